// Stand-in for the IntegerUpDown of Extended.Wpf.Toolkit, which no package registry here serves:
// a TextBox whose Value (int?) is its Text, kept from going below Minimum. Only the members Songs uses.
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
            get { return int.TryParse(Text, out int value) ? value : (int?)null; }
            set { Text = value?.ToString(); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (Value < Minimum)
            {
                Text = Minimum.ToString();
            }
        }
    }
}
