/*
 * File widget that writes the edited text back into its FileValue and supplies a new local file as
 * the default value.
 */
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Objects.Objects;

namespace de.ixvivia.Charis.Widgets;

public class FileWidget : FileWidgetBase
{
	public override void WriteFrontendValueToObject()
	{
		Dirty = false;

		if (AttributeValue == null) 
			return;

		if (string.IsNullOrWhiteSpace(StringValue))
		{
			AttributeValue._Value = null;
			UpdateStringValue();
			UpdateLastUpdated();
			return;
		}
		
		// Text ending with the stored file's technical id is taken as unchanged, so nothing is
		// written.
		if (AttributeValue._Value != null && StringValue.EndsWith(AttributeValue._Value.v_Id.ToTechnicalString()))
			return;

		AttributeValue.ValueAsFilePath = StringValue;
		UpdateStringValue();
		UpdateLastUpdated();
	}

	protected override string GetDefaultValue() => File.CreateLocalFile(ObjectForm, 2097152L);
}
