/*
 * Builds the game's file paths. The documents folder comes from an environment variable when it is
 * set and not empty. Otherwise it is a fixed subfolder of My Documents, or of the user profile if
 * that is empty. It always ends in a slash, so the other paths are made by appending to it. Init
 * creates that folder and its Save subfolder.
 */
using System;
using System.IO;

public static class GameConfig
{
	public static string gameDocumentFolder
	{
		get
		{
			string text = Environment.GetEnvironmentVariable("DSP_DOCUMENT_FOLDER");
			if (string.IsNullOrEmpty(text))
			{
				text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				if (string.IsNullOrEmpty(text))
				{
					text = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				}
				text = Path.Combine(text, "Dyson Sphere Program");
			}
			if (!text.EndsWith("/") && !text.EndsWith("\\"))
			{
				text += "/";
			}
			return text;
		}
	}

	public static string gameSaveFolder
	{
		get
		{
			return GameConfig.gameDocumentFolder + "Save/";
		}
	}

	public static string gameOptionPath
	{
		get
		{
			return GameConfig.gameDocumentFolder + "options.dat";
		}
	}

	public static string gameXMLOptionPath
	{
		get
		{
			return GameConfig.gameDocumentFolder + "options.xml";
		}
	}

	public static string versionFilename
	{
		get
		{
			return Path.Combine(AppContext.BaseDirectory, "Configs", "versions");
		}
	}

	public static void Init()
	{
		Directory.CreateDirectory(GameConfig.gameDocumentFolder);
		Directory.CreateDirectory(GameConfig.gameSaveFolder);
	}

	public static Version gameVersion = new Version(0, 6, 17, 0);
}
