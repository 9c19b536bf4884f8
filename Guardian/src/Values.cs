using System;

namespace Guardian
{
    /// <summary>
    /// Represents an integer value that can be inserted into a GUI
    /// format string.
    /// </summary>
    public class IntValue
    {
        /// <summary>
        /// The current value.
        /// </summary>
        private int value;

        /// <summary>
        /// The formatted value string. Cache this for performance.
        /// </summary>
        private string stringValue;

        /// <summary>
        /// Constructor
        /// </summary>
        public IntValue()
        {
            FormatValue = "{0:#,##0}";
        }

        /// <summary>
        /// The value to format. Will be formatted as {0}
        /// </summary>
        public int Value 
        {
            get
            {
                return value;
            }
            set
            {
                if (this.value != value || stringValue == null)
                {
                    this.value = value;

                    if (this.value >= 0 && this.value <= 100 && FormatValue.Equals("{0:#,##0}"))
                    {
                        stringValue = Globals.UserInterfaceManager.numbers[this.value];
                    }
                    else
                    {

                        stringValue = String.Format(FormatValue, this.value);
                    }
                }
            }
        }

        /// <summary>
        /// The format string for this value.
        /// </summary>
        public string FormatValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the calculated string value from the last
        /// assignment of Value.
        /// </summary>
        public string StringValue
        {
            get
            {
                return stringValue;
            }
        }
    }

    /// <summary>
    /// Represents 2 constant values as an integer a slash and an integer.
    /// Used to display current Needed/Total counters and such.
    /// </summary>
    public class DualIntValue
    {
        /// <summary>
        /// The first value.
        /// </summary>
        private int value1;

        /// <summary>
        /// The second value.
        /// </summary>
        private int value2;

        /// <summary>
        /// The formatted value string. Cache this for performance.
        /// </summary>
        private string stringValue;

        /// <summary>
        /// Set the string value
        /// </summary>
        public void SetValues(int value1, int value2)
        {
            if (this.value1 != value1 || this.value2 != value2 || stringValue == null)
            {
                this.value1 = value1;
                this.value2 = value2;

                stringValue = String.Format(FormatValue, this.value1, this.value2);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DualIntValue()
        {
            FormatValue = "{0:#,##0}/{1:#,##0}";
        }

        /// <summary>
        /// The format string for this value.
        /// </summary>
        public string FormatValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the calculated string value from the last
        /// call to SetValues.
        /// </summary>
        public string StringValue
        {
            get
            {
                return stringValue;
            }
        }
    }

    public class StringValue
    {
        private string value;

        public StringValue()
        {
            value = "";
        }

        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                }
            }
        }
    }
}
