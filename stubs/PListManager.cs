// Stand-in for the PListManager plug-in that the Unity project ships (not part of this repository):
// reads a property list through plist-cil.
using System;
using System.Collections;
using System.IO;
using Claunia.PropertyList;

public static class PListManager
{
	// Fills the table with the top-level entries of the property list; false where it is missing or can't be read.
	public static bool ParsePListFile(string path, ref Hashtable table)
	{
		try
		{
			if (!(PropertyListParser.Parse(new FileInfo(path)) is NSDictionary dictionary)) return false;
			foreach (var entry in dictionary)
			{
				table[entry.Key] = entry.Value.ToObject();
			}
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
