// Stand-in for the IntegerUpDown of Extended.Wpf.Toolkit, which no package registry here serves:
// a TextBox whose Value (int?) follows its Text, not below Minimum. Only the members Songs uses.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public int Minimum { get; set; }

        public int? Value
        {
            get { return int.TryParse(Text, out int value) ? Math.Max(value, Minimum) : (int?)null; }
            set { Text = value?.ToString(); }
        }
    }
}
