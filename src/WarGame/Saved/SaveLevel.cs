/*
 * Serializable id and value pairs for saved level data: one generic form and two concrete forms,
 * keyed by EnemyIds or string, with constructors.
 */
using UnityEngine;
using System;

[System.Serializable]
public class SavedLevel<T>
{
    public T id;
    public int value;
}

[System.Serializable]
public class SavedLevelEnemyIds
{
    public EnemyIds id;
    public int value;

    public SavedLevelEnemyIds(EnemyIds id, int value)
    {
        this.id = id;
        this.value = value;
    }
}

[System.Serializable]
public class SavedLevelString
{
    public string id;
    public int value;

    public SavedLevelString(string id, int value)
    {
        this.id = id;
        this.value = value;
    }
}
