/*
 * Moved aside unchanged from DrivingBehaviorWindows.xaml.cs: the user-defined attribute list orders
 * attributes by a Key and a Value that VISSIMUserDefinedAttribute does not have (it holds ID as text
 * and six other text fields; which one is the Value shows nowhere), and the display-type list hands
 * the network's DisplayStyle to DisplayTypeRow.FromDisplayType, which takes a LegendStyle (no
 * conversion stands anywhere). Out of the build; DrivingBehaviorWindows.StandIns.cs holds the stand-ins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class NetworkStatisticsView
    {
        private void ShowUserDefinedAttributes()
        {
            this.behaviorGrid.ItemsSource = null;
            this.behaviorGrid.Columns.Clear();
            this.AddTextColumn(StringTable.Lookup(114315417), StringTable.Lookup(114319286), 70.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114311915), StringTable.Lookup(114311930), 150.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114311882), StringTable.Lookup(114311898), 200.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114311723), StringTable.Lookup(114311737), 180.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114311691), StringTable.Lookup(114311707), 110.0, DataGridLengthUnitType.Pixel);
            this.AddTextColumn(StringTable.Lookup(114311788), StringTable.Lookup(114311802), 110.0, DataGridLengthUnitType.Pixel);
            this.AddCheckBoxColumn(StringTable.Lookup(114311752), StringTable.Lookup(114312102), 95.0);
            Style descriptionStyle = new Style(typeof(TextBlock));
            descriptionStyle.Setters.Add((SetterBase)new Setter(TextBlock.TextTrimmingProperty, (object)TextTrimming.CharacterEllipsis));
            descriptionStyle.Setters.Add((SetterBase)new Setter(ToolTipProperty, (object)new Binding(StringTable.Lookup(114312117))));
            this.behaviorGrid.Columns.Add((DataGridColumn)new DataGridTextColumn()
            {
                Header = (object)StringTable.Lookup(114312117),
                Binding = (BindingBase)new Binding(StringTable.Lookup(114312117))
                {
                    Mode = BindingMode.OneWay
                },
                ElementStyle = descriptionStyle,
                Width = new DataGridLength(350.0),
                SortMemberPath = StringTable.Lookup(114312117)
            });
            if (this.network == null)
            {
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                this.behaviorGrid.ItemsSource = (IEnumerable)this.network.UserDefinedAttributes.OrderBy<VISSIMUserDefinedAttribute, long>(attribute => attribute.Key).ThenBy<VISSIMUserDefinedAttribute, string>(attribute => attribute.Value, StringComparer.Ordinal).ToList<VISSIMUserDefinedAttribute>();
                int attributeCount = this.network.UserDefinedAttributes.Count;
                this.summaryText.Text = string.Format(StringTable.Lookup(114312071), (object)attributeCount, attributeCount == 1 ? (object)StringTable.Lookup(114312168) : (object)StringTable.Lookup(114312089));
            }
        }
        private void ShowDisplayTypes()
        {
            this.CreateDisplayTypeColumns();
            if (this.network == null)
            {
                this.displayTypeRows = new List<DisplayTypeRow>();
                this.behaviorGrid.ItemsSource = null;
                this.summaryText.Text = StringTable.Lookup(114327104);
            }
            else
            {
                this.displayTypeRows = this.network.DisplayTypes.OrderBy<KeyValuePair<int, DisplayStyle>, int>(pair => pair.Key).Select<KeyValuePair<int, DisplayStyle>, DisplayTypeRow>((pair, index) => DisplayTypeRow.FromDisplayType(index + 1, pair.Value)).ToList<DisplayTypeRow>();
                this.behaviorGrid.ItemsSource = (IEnumerable)this.displayTypeRows;
                this.summaryText.Text = string.Format(StringTable.Lookup(114312225), (object)this.displayTypeRows.Count);
            }
        }
    }
}
