/*
 * Derives a table column's width from the wider of its name and its example value, both measured
 * by GuiFactory as small text edits. Only when there is no example value is the width raised to
 * the attribute type's default or the GUI default.
 */
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects.Objects;
using System;

namespace de.ixvivia.Charis.Factories
{
    public class ColumnHeaderFactory : IColumnHeaderFactory
    {
        public int CalculateColumnWidth(object model)
        {
            // Throws for a null model and for any model that is not a TableViewColumn.
            if (model is not TableViewColumn tableViewColumn)
            {
                throw new Exception("model is empty");
            }

        string? name = tableViewColumn.Name;
            string? exampleValue = tableViewColumn.ExampleValue;

            int columnWidthBasedOnContent = Math.Max(GuiFactory.SmallTextEditBestWidth(name), GuiFactory.SmallTextEditBestWidth(exampleValue));

            if (!string.IsNullOrEmpty(exampleValue))
            {
                return columnWidthBasedOnContent;
            }

            int columnWidth = Math.Max(tableViewColumn.Attribute?.AttributeType?.DefaultColumnWidth ?? GuiDefaults.ListViewColumnWidth, columnWidthBasedOnContent);

            return columnWidth;
        }

    }
}
