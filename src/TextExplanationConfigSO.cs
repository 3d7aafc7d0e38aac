/*
 * Asset that holds a list of pairs, each a text to be explained and its explanation, created from
 * the Create menu; the code here only stores the data.
 */
using UnityEngine;
using System.Collections.Generic;

// 文本解释配置ScriptableObject
[CreateAssetMenu(fileName = "TextExplanationConfig", menuName = "TextExplanationConfig")]
public class TextExplanationConfigSO : ScriptableObject
{
    /// <summary>
    /// Serializable so the pairs are saved with the asset and editable in the inspector.
    /// </summary>
    [System.Serializable]
    public class ExplanationPair
    {
        [Header("需要解释的文本")]
        public string targetText;
        
        [TextArea(3, 5)]
        [Header("解释内容")]
        public string explanation;
    }
    
    public List<ExplanationPair> explanations = new List<ExplanationPair>();
}
