/*
 * Makes a random player name by joining two or three different words from a fixed list, filled on
 * first use. Later words are limited to those that still fit a 12-character budget, and the first
 * letter is capitalised.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public static class PlayerNameGenerator
{
    private static List<string> firstNameSyllables = new List<string>();

    private static void CreateListOfFirstNameSyllables()
    {
        firstNameSyllables.Add("magic");
        firstNameSyllables.Add("lethal");
        firstNameSyllables.Add("marvel");
        firstNameSyllables.Add("king");
        firstNameSyllables.Add("lord");
        firstNameSyllables.Add("sir");
        firstNameSyllables.Add("game");
        firstNameSyllables.Add("star");
        firstNameSyllables.Add("cherry");
        firstNameSyllables.Add("swag");
        firstNameSyllables.Add("annihilator");
        firstNameSyllables.Add("juicy");
        firstNameSyllables.Add("sweet");
        firstNameSyllables.Add("sugar");
        firstNameSyllables.Add("daddy");
        firstNameSyllables.Add("cosmic");
        firstNameSyllables.Add("galactic");
        firstNameSyllables.Add("rider ");
        firstNameSyllables.Add("super");
        firstNameSyllables.Add("hercules");
        firstNameSyllables.Add("bush");
        firstNameSyllables.Add("bunny");
        firstNameSyllables.Add("eagle");
        firstNameSyllables.Add("dragon");
        firstNameSyllables.Add("pie");
        firstNameSyllables.Add("doge");
        firstNameSyllables.Add("jenkins");
        firstNameSyllables.Add("soft");
        firstNameSyllables.Add("twin");
        firstNameSyllables.Add("lady");
        firstNameSyllables.Add("killer");
        firstNameSyllables.Add("almost");
    }

    private static string CreateNewName()
    {
        string newName = string.Empty;
        int randomLenth = Random.Range(2, 4);
        // A working copy lets each name draw words without repeats and leaves the master list
        // whole.
        var listOfAvailableSyllables = new List<string>(firstNameSyllables);
        int lengthLeft = 12; ;
        for (int i = 0; i < randomLenth; ++i)
        {
            int randomIndex = Random.Range(0, listOfAvailableSyllables.Count);
            // Whatever the first word's length, the filter below keeps the total at 12 or less.
            // "annihilator" (11) leaves 1, nothing fits, and the name is "Annihilator".
            lengthLeft -= listOfAvailableSyllables[randomIndex].Length;
            newName += listOfAvailableSyllables[randomIndex];
            listOfAvailableSyllables.RemoveAt(randomIndex);

            for(int j = 0; j < listOfAvailableSyllables.Count; ++j)
            {
                if(listOfAvailableSyllables[j].Length > lengthLeft)
                {
                    listOfAvailableSyllables.RemoveAt(j);
                    // Stepping back re-checks the element that slid into the removed slot.
                    j--;
                }
            }
            if(listOfAvailableSyllables.Count <= 0)
            {
                break;
            }
        }
        // Keeps the first character, upper-cases it and appends the rest; "kingstar" becomes
        // "Kingstar".
        return newName.Remove(1).ToUpper() + newName.Substring(1);
    }

    public static string GenerateNewPlayerName()
    {
        // Fills the list only on the first call.
        if(firstNameSyllables.Count<=0)
        {
            CreateListOfFirstNameSyllables();
        }

       return CreateNewName();
    }
}
