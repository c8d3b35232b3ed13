/*
 * Splits a text asset into one entry per line and trims any trailing carriage return, so both \n
 * and \r\n files work; a missing asset gives an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Read all first names from file
/// </summary>
public class NamesFetcher
{
    private List<string> namesList;
    public NamesFetcher(TextAsset fileWithNames)
    {
        namesList = new List<string>();
        if (fileWithNames)
        {
            string[] names = fileWithNames.text.Split('\n');

            foreach(var name in names)
            {
                namesList.Add(name.Trim('\r'));
            }
        }
    }

   public List<string> getList()
    {
        return namesList;
    }
}
