/*
 * Asset created from Unity's asset menu that holds an editable list of loading texts, each a title
 * paired with a description.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "LoadingTexts", menuName = "LoadingTexts", order = 1)]
public class LoadingTexts : ScriptableObject
{
    public List<LoadingText> loadingTexts;

    [System.Serializable]
    public class LoadingText
    {
        public string title;
        public string description;
    }
}
