/*
 * Reads a bundled text document found through BundleLocator.FindUp from two StringTable path
 * segments plus the file name; a missing file yields a message with the file name and searched
 * path instead of throwing.
 */
using System;
using System.IO;
using App.Localization;

namespace App.Dialogs;

internal static class DocumentLoader
{
	public const string OverviewFileName = "Overview.txt";

	public const string EulaFileName = "EULA.txt";

	public const string ReleaseNotesFileName = "ReleaseNotes.txt";

	public static string ReadDocument(string fileName)
	{
		string path = BundleLocator.FindUp(new string[] { StringTable.duu(), StringTable.duv(), fileName });
		if (!File.Exists(path))
		{
			return StringTable.duw() + fileName + Environment.NewLine + Environment.NewLine + StringTable.dux() + Environment.NewLine + path;
		}
		return NormalizeLineEndings(File.ReadAllText(path));
	}

	private static string NormalizeLineEndings(string text)
	{
		// Order matters: the first StringTable pair is replaced first, then each remaining
		// carriage return becomes a line feed, then the second StringTable value becomes
		// Environment.NewLine.
		return text.Replace(StringTable.duy(), StringTable.duz()).Replace('\r', '\n').Replace(StringTable.duz(), Environment.NewLine);
	}
}
