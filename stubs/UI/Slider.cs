// Stand-in for Unity's UnityEngine.UI: Slider.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Slider : Selectable
    {
        [System.Serializable]
        public partial class SliderEvent : UnityEvent<float> { }

        private float minValueField;
        private float maxValueField = 1f;
        private bool wholeNumbersField;
        private float valueField;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => minValueField;
            set { minValueField = value; Set(valueField); }
        }

        public float maxValue
        {
            get => maxValueField;
            set { maxValueField = value; Set(valueField); }
        }

        public bool wholeNumbers
        {
            get => wholeNumbersField;
            set { wholeNumbersField = value; Set(valueField); }
        }

        // Kept within minValue..maxValue (rounded when wholeNumbers); onValueChanged is raised on a change.
        public float value
        {
            get => valueField;
            set => Set(value);
        }

        private void Set(float input)
        {
            float clamped = Mathf.Clamp(input, minValueField, maxValueField);
            if (wholeNumbersField)
                clamped = Mathf.Round(clamped);
            if (clamped == valueField)
                return;
            valueField = clamped;
            onValueChanged.Invoke(clamped);
        }
    }
}
