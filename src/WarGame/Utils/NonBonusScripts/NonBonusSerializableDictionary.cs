/*
 * Concrete serializable subclasses of SerializableDictionary with string keys, holding
 * SavedTrophyData or int values.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class StringSavedTrophyDataDictionary : SerializableDictionary<string, SavedTrophyData>
{
}

[Serializable]
public class StringIntDictionary : SerializableDictionary<string, int>
{
}
