/*
 * Describes the application model as persisted objects: entities with their attributes and
 * attribute types, form views with widgets and behavior buttons, and table views with columns.
 * Every property reads and writes through the base class's Get and Set, and no field of its own
 * holds a value. Child lists are looked up through the named property on the child that points
 * back to the parent. Entity turns model edits into schema and layout: creating an attribute
 * writes its row and then its column, and AssureUsable creates the table, missing columns, a form
 * view with missing widgets and, once, a table view. FormView hands display of an object to the
 * object administration factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects.Bootstrap;
using de.ixvivia.Charis.Tools;

namespace de.ixvivia.Charis.Objects.Objects {
  /// <summary>
  /// A business class and its table.
  /// </summary>
  public class Entity : Object<Entity> {
    public string Name { get => Get<string>(); set => Set(value); }
    public string NameForPlural { get => Get<string>(); set => Set(value); }
    public string TechnicalName { get => Get<string>(); set => Set(value); }
    public string SuperClass { get => Get<string>(); set => Set(value); }
    public string Comment { get => Get<string>(); set => Set(value); }
    /// <summary>
    /// Flags are nullable; the code here tests them with == true or != true, so null behaves like
    /// false.
    /// </summary>
    public bool? Hidden { get => Get<bool?>(); set => Set(value); }
    public bool? ModelData { get => Get<bool?>(); set => Set(value); }
    public bool? CopyModelData { get => Get<bool?>(); set => Set(value); }
    public Attribute IdentifyingAttribute { get => Get<Attribute>(); set => Set(value); }

    /// <summary>
    /// The name passed is the property on Attribute that refers back to this entity; FormViews
    /// works the same way.
    /// </summary>
    public IList<Attribute> Attributes => Children<Attribute>(nameof(Attribute.Entity));

    public IList<FormView> FormViews => Children<FormView>(nameof(FormView.Entity));

    /// <summary>
    /// The generated class of this entity for its database.
    /// </summary>
    public Type CodeType => TechnicalName?.CodeType(DbSettings?.NameWithoutSuffix);

    /// <summary>
    /// Builds, saves and adds the column for one attribute in a fixed order. The type is looked up
    /// by technical name; if that yields no type, AssureColumn adds no column. The write comes
    /// before ResetCollections and AssureColumn, so the column is only added for an attribute that
    /// already has its row.
    /// </summary>
    Attribute createAttribute(string name, string technicalName, string attributeType, bool? inherited, Entity referencedEntity = null, int? minimumCardinality = null) {
      var attribute = NewObject<Attribute>(DbSettings);
      attribute.Entity = this;
      attribute.Name = name;
      attribute.TechnicalName = technicalName;
      attribute.AttributeType = AttributeType.ByTechnicalName(attributeType, DbSettings);
      attribute.Inherited = inherited;
      attribute.ReferencedEntity = referencedEntity;
      attribute.MinimumCardinality = minimumCardinality;
      // Only a ReferencesById collection has no upper bound; every other kind holds at most one
      // value.
      attribute.MaximumCardinality = attributeType == AttributeType.ReferencesById ? (int?)null : 1;
      // Attributes is read before the new row is written, so with 3 existing attributes the new
      // one gets sort key 4.
      attribute.SortKey = Attributes.Count + 1;
      attribute.WriteToDatabase();
      ResetCollections();
      attribute.AssureColumn();
      return attribute;
    }

    /// <summary>
    /// The caller chooses whether the attribute is inherited; the two helpers below always pass
    /// true.
    /// </summary>
    public Attribute CreateStringAttribute(string name, string technicalName, bool inherited) => createAttribute(name, technicalName, "String", inherited);

    public Attribute CreateInstantAttribute(string name, string technicalName, bool inherited) => createAttribute(name, technicalName, "Instant", inherited);

    public Attribute CreateInheritedStringAttribute(string name, string technicalName) => createAttribute(name, technicalName, "String", true);

    public Attribute CreateInheritedBooleanAttribute(string name, string technicalName) => createAttribute(name, technicalName, "Boolean", true);

    /// <summary>
    /// A reference to one row of referencedEntity, or with isCollection the list of its rows that refer back to this entity's
    /// row (InverseAttribute: the first reference of referencedEntity to this entity).
    /// </summary>
    public Attribute CreateReferenceByIdAttribute(string name, string technicalName, Entity referencedEntity, int? minimumCardinality = null, bool? isCollection = null, bool? inherited = null) {
      // Null and false both mean a single reference.
      var collection = isCollection == true;
      var attribute = createAttribute(name, technicalName, collection ? AttributeType.ReferencesById : AttributeType.ReferenceById, inherited, referencedEntity, minimumCardinality);
      // Example: Customer creating "Orders" as a collection of Order finds Order's first
      // ReferenceById attribute pointing at Customer and stores it as the inverse. If Order has no
      // such reference yet, InverseAttribute stays null and is still written.
      if (collection && referencedEntity != null) {
        // The referenced entity's attributes are reset first so the lookup sees its current
        // attribute list.
        referencedEntity.ResetCollections();
        attribute.InverseAttribute = referencedEntity.Attributes.FirstOrDefault(x => Equals(x.ReferencedEntity, this) && x.AttributeType?.IsReferenceById == true);
        // The first write happened inside createAttribute, so this second write saves the inverse
        // link.
        attribute.WriteToDatabase();
      }
      return attribute;
    }

    /// <summary>
    /// Makes the entity usable: its table and columns, a form view with a widget per attribute, and a table view with a column
    /// per single-valued attribute.
    /// </summary>
    public void AssureUsable() {
      // The table is created first, because AssureColumn only adds a column once the entity's
      // table exists.
      new BootstrapEntity(TechnicalName).AssureDatabaseTable(DbSettings);
      // Read once and reused for the columns, the widgets and the table view below.
      var attributes = Attributes;
      foreach (var attribute in attributes)
        attribute.AssureColumn();

      // Only the first form view is completed; an entity without one gets a new view named like
      // the entity.
      var formView = FormViews.FirstOrDefault();
      if (formView == null) {
        formView = NewObject<FormView>(DbSettings);
        formView.Entity = this;
        formView.Name = Name;
        formView.WriteToDatabase();
        ResetCollections();
      }
      var widgets = formView.Widgets;
      // Widgets are added only for attributes that have none yet, so repeated calls never
      // duplicate a widget.
      foreach (var attribute in attributes.Where(a => !widgets.Any(w => Equals(w.Attribute, a)))) {
        var widget = NewObject<FormViewWidget>(DbSettings);
        widget.FormView = formView;
        widget.Attribute = attribute;
        widget.Name = attribute.Name;
        // Stays null when the attribute has no type.
        widget.WidgetType = attribute.AttributeType?.DefaultWidgetType;
        widget.SortKey = attribute.SortKey;
        widget.WriteToDatabase();
      }
      formView.ResetCollections();

      // An entity that already has any table view gets nothing more, so attributes added later are
      // not added as columns here.
      if (ObjectsByIntValue<TableView>(nameof(TableView.Entity), Id, DbSettings).Any())
        return;
      var tableView = NewObject<TableView>(DbSettings);
      tableView.Entity = this;
      // Falls back to the singular name when no plural is set.
      tableView.Name = NameForPlural ?? Name;
      tableView.WriteToDatabase();
      // Collection attributes get no column; single references by id still do.
      foreach (var attribute in attributes.Where(a => a.AttributeType?.TechnicalName != AttributeType.ReferencesById)) {
        var column = NewObject<TableViewColumn>(DbSettings);
        column.TableView = tableView;
        column.Attribute = attribute;
        column.Name = attribute.Name;
        column.SortKey = attribute.SortKey;
        column.WriteToDatabase();
      }
    }
  }

  /// <summary>
  /// An attribute (column) of an entity.
  /// </summary>
  public class Attribute : Object<Attribute> {
    /// <summary>
    /// The new modifier hides an inherited member named Entity, so this typed property is used
    /// whenever the static type is Attribute.
    /// </summary>
    public new Entity Entity { get => Get<Entity>(); set => Set(value); }
    public string Name { get => Get<string>(); set => Set(value); }
    public string TechnicalName { get => Get<string>(); set => Set(value); }
    public string Comment { get => Get<string>(); set => Set(value); }
    public AttributeType AttributeType { get => Get<AttributeType>(); set => Set(value); }
    public Entity ReferencedEntity { get => Get<Entity>(); set => Set(value); }
    /// <summary>
    /// Set by Entity.CreateReferenceByIdAttribute for collections: the single reference on the
    /// other side that points back.
    /// </summary>
    public Attribute InverseAttribute { get => Get<Attribute>(); set => Set(value); }
    public Attribute InverseAttributeTarget { get => Get<Attribute>(); set => Set(value); }
    /// <summary>
    /// These point to other attributes rather than holding a value themselves.
    /// </summary>
    public Attribute AllowedValuesAttribute { get => Get<Attribute>(); set => Set(value); }
    public Attribute SuggestedValuesAttribute { get => Get<Attribute>(); set => Set(value); }
    public Attribute VisibilityCondition { get => Get<Attribute>(); set => Set(value); }
    public Attribute EnablingCondition { get => Get<Attribute>(); set => Set(value); }
    public Attribute EditableCondition { get => Get<Attribute>(); set => Set(value); }
    public Attribute ErrorMessage { get => Get<Attribute>(); set => Set(value); }
    public Attribute WarnMessage { get => Get<Attribute>(); set => Set(value); }
    public Attribute InfoMessage { get => Get<Attribute>(); set => Set(value); }
    public int? MinimumCardinality { get => Get<int?>(); set => Set(value); }
    /// <summary>
    /// Null for ReferencesById collections and 1 for everything else when created through Entity.
    /// </summary>
    public int? MaximumCardinality { get => Get<int?>(); set => Set(value); }
    public bool? Transient { get => Get<bool?>(); set => Set(value); }
    public bool? RunCodeWhenChanged { get => Get<bool?>(); set => Set(value); }
    public bool? RunCodeForValue { get => Get<bool?>(); set => Set(value); }
    public bool? Inherited { get => Get<bool?>(); set => Set(value); }
    public bool? LanguageSpecific { get => Get<bool?>(); set => Set(value); }

    /// <summary>
    /// A calculated attribute gets its value from code, not from a column.
    /// </summary>
    public bool IsCalculated() => RunCodeForValue == true;

    /// <summary>
    /// Adds the column of this attribute when its entity's table exists and lacks it.
    /// </summary>
    public void AssureColumn() {
      // Skips transient attributes, types without a SQLite type (collections) and attributes whose
      // entity has no technical name. Otherwise both the SQLite and the SQL Server type are handed
      // over with the current database settings.
      var type = AttributeType;
      if (Transient != true && type?.SqliteType != null && Entity?.TechnicalName != null)
        new BootstrapAttribute(Entity.TechnicalName, TechnicalName, type.SqliteType, type.SqlServerType).AssureDatabaseColumn(DbSettings);
    }
  }

  /// <summary>
  /// The kind of an attribute and the SQL type of its column (none for collections).
  /// </summary>
  public class AttributeType : Object<AttributeType> {
    /// <summary>
    /// Each constant equals its own name, e.g. "ReferenceById", and is compared with TechnicalName.
    /// </summary>
    public const string ReferenceById = nameof(ReferenceById);
    public const string ReferenceByLoid = nameof(ReferenceByLoid);
    public const string ReferencesById = nameof(ReferencesById);

    public string Name { get => Get<string>(); set => Set(value); }
    public string TechnicalName { get => Get<string>(); set => Set(value); }
    public string SqliteType { get => Get<string>(); set => Set(value); }
    public string SqlServerType { get => Get<string>(); set => Set(value); }
    public int? DefaultColumnWidth { get => Get<int?>(); set => Set(value); }
    /// <summary>
    /// Copied into a new widget's WidgetType by Entity.AssureUsable.
    /// </summary>
    public WidgetType DefaultWidgetType { get => Get<WidgetType>(); set => Set(value); }

    public bool IsReferenceById => TechnicalName == ReferenceById;

    public bool IsReferenceByLoid => TechnicalName == ReferenceByLoid;

    /// <summary>
    /// Builds an equality condition on the TechnicalName column and fetches the matching type from
    /// the same database settings.
    /// </summary>
    public static AttributeType ByTechnicalName(string technicalName, DatabaseSettings settings) => ObjectByValue<AttributeType>(Database.ToSqlEqualCondition(nameof(TechnicalName), technicalName, settings), settings);
  }

  public class WidgetType : Object<WidgetType> {
    public string Name { get => Get<string>(); set => Set(value); }
    public string TechnicalName { get => Get<string>(); set => Set(value); }
    public string ClassName { get => Get<string>(); set => Set(value); }

    public string GetClassName() => ClassName;
  }

  /// <summary>
  /// A window layout for an entity: widgets and behaviors.
  /// </summary>
  public class FormView : Object<FormView> {
    public new Entity Entity { get => Get<Entity>(); set => Set(value); }
    public string Name { get => Get<string>(); set => Set(value); }
    public bool? ReadOnly { get => Get<bool?>(); set => Set(value); }
    public bool? AutoSave { get => Get<bool?>(); set => Set(value); }
    public bool? HideTitleBar { get => Get<bool?>(); set => Set(value); }

    /// <summary>
    /// One child type, ViewBehavior, is listed here under three roles, each found through a
    /// different back-reference.
    /// </summary>
    public IList<FormViewWidget> Widgets => Children<FormViewWidget>(nameof(FormViewWidget.FormView));

    public IList<ViewBehavior> ViewBehaviors => Children<ViewBehavior>(nameof(ViewBehavior.FormView));

    public IList<ViewBehavior> AdditionalViewBehaviors => Children<ViewBehavior>(nameof(ViewBehavior.AdditionalFormView));

    public IList<ViewBehavior> AutoStartViewBehaviors => Children<ViewBehavior>(nameof(ViewBehavior.AutoStartFormView));

    /// <summary>
    /// Shows obj with this form view, in the window already showing this view or a new one; without an object (a widget
    /// of an embedded view on an empty reference) no window opens.
    /// </summary>
    public void Show(object obj, IObjectList list = null, string customName = null, IFocusable originatedFrom = null) {
      // A null object opens nothing. Otherwise an existing window for this view is reused before a
      // new one is created.
      if (obj != null)
        Factories.ObjectAdministration.FindOrCreateObjectAdministration(this).ShowObject(obj, list, customName, originatedFrom);
    }

    /// <summary>
    /// Always asks for a new window, and unlike Show it does not check obj for null.
    /// </summary>
    public void ShowInNewForm(object obj, IObjectList list, string customName, IFocusable originatedFrom) => Factories.ObjectAdministration.CreateObjectAdministration(this).ShowObject(obj, list, customName, originatedFrom);

    /// <summary>
    /// An unsaved form view holding only the given widget, for editing that (language-specific) value on its own.
    /// </summary>
    public static FormView CreateTranslationFormView(object obj, FormViewWidget formViewWidget) {
      // The settings come from obj only when it is an Abstract.Object, and are null otherwise. The
      // view is never written to the database.
      var formView = NewObject((obj as Abstract.Object)?.DbSettings);
      formView.Entity = formViewWidget?.FormView?.Entity;
      formView.Name = formViewWidget?.Name;
      // Only the view's list gains the widget; the widget's own FormView is left unchanged. A null
      // widget yields a view with no entity, no name and no widgets.
      if (formViewWidget != null)
        formView.Widgets.Add(formViewWidget);
      return formView;
    }
  }

  /// <summary>
  /// The layout values of a form view widget.
  /// </summary>
  public abstract class FormViewWidgetBase : Object<FormViewWidget> {
    /// <summary>
    /// The base names FormViewWidget as its type argument, so these values belong to the widget's
    /// own record.
    /// </summary>
    public int? Width { get => Get<int?>(); set => Set(value); }
    public int? Height { get => Get<int?>(); set => Set(value); }
    public string FormatString { get => Get<string>(); set => Set(value); }
    public string Comment { get => Get<string>(); set => Set(value); }
  }

  /// <summary>
  /// One widget of a form view.
  /// </summary>
  public class FormViewWidget : FormViewWidgetBase {
    public FormView FormView { get => Get<FormView>(); set => Set(value); }
    public string Name { get => Get<string>(); set => Set(value); }
    public Attribute Attribute { get => Get<Attribute>(); set => Set(value); }
    public WidgetType WidgetType { get => Get<WidgetType>(); set => Set(value); }
    public string WidgetClass { get => Get<string>(); set => Set(value); }
    public int? Rows { get => Get<int?>(); set => Set(value); }
    public bool? AdjacentToPredecessor { get => Get<bool?>(); set => Set(value); }
    public Attribute TargetAttribute { get => Get<Attribute>(); set => Set(value); }
    public Attribute AllowedTargetValues { get => Get<Attribute>(); set => Set(value); }
    public bool? NoBorder { get => Get<bool?>(); set => Set(value); }
    public bool? LabelAsTab { get => Get<bool?>(); set => Set(value); }
    public bool? LabelOnTop { get => Get<bool?>(); set => Set(value); }
    public FormView DetailsFormView { get => Get<FormView>(); set => Set(value); }
    public FormView EmbeddedFormView { get => Get<FormView>(); set => Set(value); }
    public TableView TableView { get => Get<TableView>(); set => Set(value); }
    public bool? FilterByContains { get => Get<bool?>(); set => Set(value); }
    public AttributeType AttributeType { get => Get<AttributeType>(); set => Set(value); }
    public string DisplayValue { get => Get<string>(); set => Set(value); }
    public Attribute AttributeForFocusedRow { get => Get<Attribute>(); set => Set(value); }
    public Attribute AttributeForFilteredList { get => Get<Attribute>(); set => Set(value); }
    public bool? RunCodeWhenActivated { get => Get<bool?>(); set => Set(value); }
    public ViewBehavior DefaultViewBehavior { get => Get<ViewBehavior>(); set => Set(value); }
    public bool? NoTrim { get => Get<bool?>(); set => Set(value); }
    public string FontName { get => Get<string>(); set => Set(value); }
    public int? FontSize { get => Get<int?>(); set => Set(value); }
    public bool? ValueInvisible { get => Get<bool?>(); set => Set(value); }
    public bool? ReadOnly { get => Get<bool?>(); set => Set(value); }
    public bool? Mandatory { get => Get<bool?>(); set => Set(value); }
    public int? AutomaticallyCommitValue { get => Get<int?>(); set => Set(value); }
    public bool? UseAdditionalWidth { get => Get<bool?>(); set => Set(value); }
    public bool? UseAdditionalHeight { get => Get<bool?>(); set => Set(value); }
    public int? PeriodicallyUpdateValue { get => Get<int?>(); set => Set(value); }

    public IList<ViewBehavior> ViewBehaviors => Children<ViewBehavior>(nameof(ViewBehavior.FormViewWidget));

    /// <summary>
    /// Joins entity, form view and widget name with slashes. A null part becomes an empty segment,
    /// e.g. "//Name" when the widget has no form view.
    /// </summary>
    public string ToFullString() => $"{FormView?.Entity}/{FormView}/{Name}";
  }

  /// <summary>
  /// A method of the business object (TechnicalName) with an optional parameter object.
  /// </summary>
  public class Behavior : Object<Behavior> {
    public new Entity Entity { get => Get<Entity>(); set => Set(value); }
    public string Name { get => Get<string>(); set => Set(value); }
    public string TechnicalName { get => Get<string>(); set => Set(value); }
    /// <summary>
    /// The default question, used by ViewBehavior.GetConfirmationQuestion when the button sets none
    /// of its own.
    /// </summary>
    public string ConfirmationQuestion { get => Get<string>(); set => Set(value); }
    public Entity ParameterEntity { get => Get<Entity>(); set => Set(value); }
    public FormView ParameterFormView { get => Get<FormView>(); set => Set(value); }
    public bool? RunCodeForInitParameter { get => Get<bool?>(); set => Set(value); }
  }

  public abstract class ViewBehaviorBase : Object<ViewBehavior> {
    public bool? AlignRight { get => Get<bool?>(); set => Set(value); }
    public int? ImageIndex { get => Get<int?>(); set => Set(value); }
    public File Image { get => Get<File>(); set => Set(value); }
  }

  /// <summary>
  /// A behavior placed as a button on a form view or widget.
  /// </summary>
  public class ViewBehavior : ViewBehaviorBase {
    public Behavior Behavior { get => Get<Behavior>(); set => Set(value); }
    public FormView FormView { get => Get<FormView>(); set => Set(value); }
    public FormView AdditionalFormView { get => Get<FormView>(); set => Set(value); }
    public FormView AutoStartFormView { get => Get<FormView>(); set => Set(value); }
    public FormViewWidget FormViewWidget { get => Get<FormViewWidget>(); set => Set(value); }
    public string KeyboardShortcut { get => Get<string>(); set => Set(value); }
    public string PreferredCaption { get => Get<string>(); set => Set(value); }
    public string ConfirmationQuestion { get => Get<string>(); set => Set(value); }
    public bool? ShowCaption { get => Get<bool?>(); set => Set(value); }
    public bool? RequiresValidity { get => Get<bool?>(); set => Set(value); }
    public Attribute EnablingCondition { get => Get<Attribute>(); set => Set(value); }

    /// <summary>
    /// An empty or null PreferredCaption falls back to the behavior's name, e.g. "" with behavior
    /// "Delete" gives "Delete".
    /// </summary>
    public string EffectiveCaption => string.IsNullOrEmpty(PreferredCaption) ? Behavior?.Name : PreferredCaption;

    public string GetConfirmationQuestion() => string.IsNullOrEmpty(ConfirmationQuestion) ? Behavior?.ConfirmationQuestion : ConfirmationQuestion;

    /// <summary>
    /// True when either the button or its behavior has a non-empty question.
    /// </summary>
    public bool HasConfirmationQuestion() => !string.IsNullOrEmpty(GetConfirmationQuestion());
  }

  public abstract class TableViewBase : Object<TableView> {
    public new Entity Entity { get => Get<Entity>(); set => Set(value); }
    public string Name { get => Get<string>(); set => Set(value); }
    public bool? DynamicRowHeight { get => Get<bool?>(); set => Set(value); }
    /// <summary>
    /// Both colours are taken from other attributes rather than stored as values.
    /// </summary>
    public Attribute ForegroundColor { get => Get<Attribute>(); set => Set(value); }
    public Attribute BackgroundColor { get => Get<Attribute>(); set => Set(value); }

    /// <summary>
    /// Read anew on each access: a list applies the user's column configuration to these objects.
    /// </summary>
    public IList<TableViewColumn> Columns => ObjectsByIntValue<TableViewColumn>(nameof(TableViewColumn.TableView), Id, DbSettings);
  }

  /// <summary>
  /// A list layout of an entity: its grid columns.
  /// </summary>
  public class TableView : TableViewBase { }

  public class TableViewColumn : Object<TableViewColumn> {
    public TableView TableView { get => Get<TableView>(); set => Set(value); }
    public string Name { get => Get<string>(); set => Set(value); }
    public string ExampleValue { get => Get<string>(); set => Set(value); }
    public Attribute Attribute { get => Get<Attribute>(); set => Set(value); }
    public TableView EmbeddedTableView { get => Get<TableView>(); set => Set(value); }
    public int? Width { get => Get<int?>(); set => Set(value); }
    public string FormatString { get => Get<string>(); set => Set(value); }
    public bool? FixedWidth { get => Get<bool?>(); set => Set(value); }
    public bool? Invisible { get => Get<bool?>(); set => Set(value); }
    /// <summary>
    /// SortingDirection and HorizontalAlignment are the model classes declared at the end of this
    /// file, each holding only a Name.
    /// </summary>
    public SortingDirection SortingDirection { get => Get<SortingDirection>(); set => Set(value); }
    public HorizontalAlignment HorizontalAlignment { get => Get<HorizontalAlignment>(); set => Set(value); }

    /// <summary>
    /// Null when the column has no attribute.
    /// </summary>
    public string AttributeTechnicalName => Attribute?.TechnicalName;
  }

  /// <summary>
  /// A named choice stored like any other model object.
  /// </summary>
  public class SortingDirection : Object<SortingDirection> {
    public string Name { get => Get<string>(); set => Set(value); }
  }

  public class HorizontalAlignment : Object<HorizontalAlignment> {
    public string Name { get => Get<string>(); set => Set(value); }
  }
}
