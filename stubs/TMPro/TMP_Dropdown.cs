// Stand-in for TextMesh Pro's TMPro: TMP_Dropdown.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_Dropdown : Selectable
    {
        [System.Serializable]
        public partial class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [System.Serializable]
        public partial class DropdownEvent : UnityEvent<int> { }

        private int valueField;

        // Shows the chosen option's text after RefreshShownValue, when set.
        public TMP_Text captionText { get; set; }

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        // Kept within the option indices; onValueChanged is raised when it changes.
        public int value
        {
            get => valueField;
            set
            {
                if (options.Count == 0)
                    return;
                int clamped = System.Math.Clamp(value, 0, options.Count - 1);
                if (clamped == valueField)
                    return;
                valueField = clamped;
                RefreshShownValue();
                onValueChanged.Invoke(valueField);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            valueField = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (string option in optionList)
                options.Add(new OptionData(option));
            RefreshShownValue();
        }

        /// <summary>
        /// When the value is past the last option, this stub shows empty text; TMP_Dropdown clamps
        /// the index and shows the last option.
        /// </summary>
        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = valueField < options.Count ? options[valueField].text : string.Empty;
        }
    }
}
