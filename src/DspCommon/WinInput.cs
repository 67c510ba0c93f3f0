/*
 * Reads live key state through the Win32 API; bit 0x8000 of GetAsyncKeyState is set while the key
 * is down.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public static class WinInput
{
    [DllImport("user32.dll")]
    private static extern int GetAsyncKeyState(int vKey);

    public static bool GetKey(VKey vkey)
    {
        if (vkey == VKey.NONE) return false; // 玩家将此键设为NONE表示不接受的意思
        // Reports false while the application is unfocused, even if the key is held.
        return Application.isFocused && (GetAsyncKeyState((int)vkey) & 0x8000) != 0;
    }
}
