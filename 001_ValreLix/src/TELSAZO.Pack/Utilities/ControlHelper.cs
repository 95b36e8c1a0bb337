using System;
using System.Collections.Generic;
using System.Reflection;
using TELSAZO.Pack.Language;
using Eto.Forms;

namespace TELSAZO.Pack.Utilities
{
    public static class ControlHelper
    {
        /// <summary>
        /// Replaces the items with one placeholder T whose Name shows the text. T needs a public
        /// parameterless constructor and a writable Name property, or InvalidOperationException is
        /// thrown. Only null falls back to the lower-cased "varies" text; an empty string is used
        /// as given.
        /// </summary>
        public static void SetDropDownVaries<T>(this DropDown dropDown, string placeholderText) where T : new()
        {
            if (placeholderText == null)
            {
                placeholderText = $"({Strings.Varies.ToLower()})";
            }

            // Create a new instance of T and set its Name property to the placeholder text
            var placeholderItem = new T();

            // Use reflection to set the Name property if it exists
            PropertyInfo nameProperty = typeof(T).GetProperty("Name");

            if (nameProperty != null && nameProperty.CanWrite)
            {
                nameProperty.SetValue(placeholderItem, placeholderText);
            }
            else
            {
                throw new InvalidOperationException(
                    $"{typeof(T).Name} must have a writable 'Name' property.");
            }

            // Set the data store to this single element
            dropDown.DataStore = new List<object> {placeholderItem};

            // Bind the text binding to "Name"
            dropDown.ItemTextBinding = new PropertyBinding<string>("Name");

            // Make sure it’s selected
            dropDown.SelectedIndex = 0;

            // Keep it enabled so it can be styled via ThemeStyler.ApplyDropDown(...)
            dropDown.Enabled = true;
        }


        /// <summary>
        /// Same single-item placeholder for a ComboBox, except that both null and empty text fall
        /// back to "varies".
        /// </summary>
        public static void SetComboBoxVaries(this ComboBox comboBox, string placeholderText)
        {
            // If none specified, replicate the same default logic as the DropDown
            if (string.IsNullOrEmpty(placeholderText))
            {
                placeholderText = $"({Strings.Varies.ToLower()})";
            }

            // Set the ComboBox data store to just one item: the string
            comboBox.DataStore = new List<object> {placeholderText};

            // This explicitly sets the displayed text.
            comboBox.Text = placeholderText;

            // Make sure this item is selected.
            comboBox.SelectedIndex = 0;

            // Make it read-only so user can’t change it
            comboBox.ReadOnly = true;

            // Keep it enabled so it can be styled via ThemeStyler.ApplyComboBox(...)
            comboBox.Enabled = true;
        }
    }
}
