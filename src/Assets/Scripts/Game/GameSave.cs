/*
 * Plain holder for save-file header values such as size, client version, tick, time and image
 * bytes.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

public class GameSaveHeader
{
    public int headerVersion;
    public long fileSize;
    public Version gameClientVersion;
    public long gameTick;
    public DateTime saveTime;
    public byte[] themeImage;
}
