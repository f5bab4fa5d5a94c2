/*
 * Binds enum types to WinForms combo boxes, list boxes and grid combo columns by wrapping each
 * value in an EnumItem that pairs it with a display label. The fill and column methods build items
 * through CreateItem. The getter and selection methods read them back and also accept raw enum
 * values placed in the list directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using App.Localization;

namespace App.Dialogs;

public static class EnumBinding
{
	/// <summary>
	/// ToString returns Label, so list controls that show items through ToString display the label
	/// rather than the enum name.
	/// </summary>
	public sealed class EnumItem<T>(T value, string label)
	where T : struct, Enum
	{
		public T Value { get; } = value;

		public string Label { get; } = label;

		public override string ToString()
		{
			return Label;
		}
	}

	public static void FillComboBox<T>(ComboBox? comboBox, Func<T, string>? getLabel = null) where T : struct, Enum
	{
		ArgumentNullException.ThrowIfNull(comboBox, StringTable.duq());
		comboBox.Items.Clear();
		T[] values = Enum.GetValues<T>();
		for (int i = 0; i < values.Length; i++)
		{
			comboBox.Items.Add(CreateItem(values[i], getLabel));
		}
		// The first value is selected after filling; an enum with no members leaves the selection
		// untouched.
		if (comboBox.Items.Count > 0)
		{
			comboBox.SelectedIndex = 0;
		}
	}

	public static void FillListBox<T>(ListBox? listBox, Func<T, string>? getLabel = null) where T : struct, Enum
	{
		ArgumentNullException.ThrowIfNull(listBox, StringTable.dur());
		listBox.Items.Clear();
		T[] values = Enum.GetValues<T>();
		for (int i = 0; i < values.Length; i++)
		{
			listBox.Items.Add(CreateItem(values[i], getLabel));
		}
		if (listBox.Items.Count > 0)
		{
			listBox.SelectedIndex = 0;
		}
	}

	public static T GetComboBoxValue<T>(ComboBox comboBox, T defaultValue) where T : struct, Enum
	{
		if (comboBox.SelectedItem is EnumItem<T> item)
		{
			return item.Value;
		}
		if (comboBox.SelectedItem is T result)
		{
			return result;
		}
		// Only the combo box getter also parses string items by enum name; anything unmatched,
		// including no selection, returns defaultValue.
		if (comboBox.SelectedItem is string s && Enum.TryParse<T>(s, out var parsed))
		{
			return parsed;
		}
		return defaultValue;
	}

	public static T GetListBoxValue<T>(ListBox listBox, T defaultValue) where T : struct, Enum
	{
		if (listBox.SelectedItem is EnumItem<T> item)
		{
			return item.Value;
		}
		if (listBox.SelectedItem is T result)
		{
			return result;
		}
		return defaultValue;
	}

	public static void SelectEnumValue<T>(ComboBox comboBox, T value) where T : struct, Enum
	{
		int i;
		for (i = 0; i < comboBox.Items.Count; i++)
		{
			if (comboBox.Items[i] is EnumItem<T> item && EqualityComparer<T>.Default.Equals(item.Value, value))
			{
				comboBox.SelectedIndex = i;
				return;
			}
			if (comboBox.Items[i] is T rawValue && EqualityComparer<T>.Default.Equals(rawValue, value))
			{
				comboBox.SelectedIndex = i;
				return;
			}
		}
		// When no item matches value, the first item is selected instead of keeping the previous
		// selection.
		if (comboBox.Items.Count > 0)
		{
			comboBox.SelectedIndex = 0;
		}
	}

	public static DataGridViewComboBoxColumn CreateEnumColumn<T>(string propertyName, string headerText, Func<T, string>? getLabel = null, float fillWeight = 80f) where T : struct, Enum
	{
		// DisplayMember and ValueMember come from StringTable; the cell binds to the enum only if
		// they match EnumItem property names.
		var items = Enum.GetValues<T>().Select((T item) => CreateItem(item, getLabel)).ToList();
		return new DataGridViewComboBoxColumn
		{
			DataPropertyName = propertyName,
			HeaderText = headerText,
			DataSource = items,
			DisplayMember = StringTable.dus(),
			ValueMember = StringTable.dut(),
			ValueType = typeof(T),
			FillWeight = fillWeight,
			FlatStyle = FlatStyle.Standard
		};
	}

	private static EnumItem<T> CreateItem<T>(T value, Func<T, string>? getLabel) where T : struct, Enum
	{
		// Without getLabel, or when it returns null, the label is the value's ToString name, e.g.
		// Red shows as Red.
		return new EnumItem<T>(value: value, label: getLabel?.Invoke(value) ?? value.ToString());
	}
}
