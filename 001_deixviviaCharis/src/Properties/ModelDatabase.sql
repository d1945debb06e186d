-- The model of the framework's own entities (SQLite). The build turns it into the embedded modelDatabaseFile;
-- initModelDatabase runs the same script on a new user database. "references" names the table an Id or Loid points at.
create table [AttributeType] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Name] nvarchar(4000) null collate nocase, [TechnicalName] nvarchar(4000) null collate nocase, [SqliteType] nvarchar(4000) null collate nocase, [SqlServerType] nvarchar(4000) null collate nocase, [DefaultColumnWidth] int null, [DefaultWidgetType] int null references [WidgetType]);
create table [WidgetType] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Name] nvarchar(4000) null collate nocase, [TechnicalName] nvarchar(4000) null collate nocase, [ClassName] nvarchar(4000) null collate nocase);
create table [SortingDirection] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Name] nvarchar(4000) null collate nocase);
create table [HorizontalAlignment] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Name] nvarchar(4000) null collate nocase);
create table [Entity] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Name] nvarchar(4000) null collate nocase, [NameForPlural] nvarchar(4000) null collate nocase, [TechnicalName] nvarchar(4000) null collate nocase, [SuperClass] nvarchar(4000) null collate nocase, [Comment] nvarchar(4000) null collate nocase,
  [Hidden] bit null, [ModelData] bit null, [CopyModelData] bit null, [IdentifyingAttribute] int null references [Attribute]);
create table [Attribute] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Entity] int null references [Entity], [Name] nvarchar(4000) null collate nocase, [TechnicalName] nvarchar(4000) null collate nocase, [Comment] nvarchar(4000) null collate nocase, [AttributeType] int null references [AttributeType],
  [ReferencedEntity] int null references [Entity], [InverseAttribute] int null references [Attribute], [InverseAttributeTarget] int null references [Attribute], [AllowedValuesAttribute] int null references [Attribute],
  [SuggestedValuesAttribute] int null references [Attribute], [VisibilityCondition] int null references [Attribute], [EnablingCondition] int null references [Attribute], [EditableCondition] int null references [Attribute],
  [ErrorMessage] int null references [Attribute], [WarnMessage] int null references [Attribute], [InfoMessage] int null references [Attribute], [MinimumCardinality] int null, [MaximumCardinality] int null,
  [Transient] bit null, [RunCodeWhenChanged] bit null, [RunCodeForValue] bit null, [Inherited] bit null, [LanguageSpecific] bit null);
create table [FormView] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Entity] int null references [Entity], [Name] nvarchar(4000) null collate nocase, [ReadOnly] bit null, [AutoSave] bit null, [HideTitleBar] bit null);
create table [FormViewWidget] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [FormView] int null references [FormView], [Name] nvarchar(4000) null collate nocase, [Attribute] int null references [Attribute], [WidgetType] int null references [WidgetType], [WidgetClass] nvarchar(4000) null collate nocase,
  [Comment] nvarchar(4000) null collate nocase, [Width] int null, [Height] int null, [FormatString] nvarchar(4000) null collate nocase, [Rows] int null, [AdjacentToPredecessor] bit null,
  [TargetAttribute] int null references [Attribute], [AllowedTargetValues] int null references [Attribute], [NoBorder] bit null, [LabelAsTab] bit null, [LabelOnTop] bit null,
  [DetailsFormView] int null references [FormView], [EmbeddedFormView] int null references [FormView], [TableView] int null references [TableView], [FilterByContains] bit null,
  [AttributeType] int null references [AttributeType], [DisplayValue] nvarchar(4000) null collate nocase, [AttributeForFocusedRow] int null references [Attribute], [AttributeForFilteredList] int null references [Attribute],
  [RunCodeWhenActivated] bit null, [DefaultViewBehavior] int null references [ViewBehavior], [NoTrim] bit null, [FontName] nvarchar(4000) null collate nocase, [FontSize] int null, [ValueInvisible] bit null,
  [ReadOnly] bit null, [Mandatory] bit null, [AutomaticallyCommitValue] int null, [UseAdditionalWidth] bit null, [UseAdditionalHeight] bit null, [PeriodicallyUpdateValue] int null);
create table [Behavior] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Entity] int null references [Entity], [Name] nvarchar(4000) null collate nocase, [TechnicalName] nvarchar(4000) null collate nocase, [ConfirmationQuestion] nvarchar(4000) null collate nocase,
  [ParameterEntity] int null references [Entity], [ParameterFormView] int null references [FormView], [RunCodeForInitParameter] bit null);
create table [ViewBehavior] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Behavior] int null references [Behavior], [FormView] int null references [FormView], [AdditionalFormView] int null references [FormView], [AutoStartFormView] int null references [FormView],
  [FormViewWidget] int null references [FormViewWidget], [KeyboardShortcut] nvarchar(4000) null collate nocase, [PreferredCaption] nvarchar(4000) null collate nocase, [ConfirmationQuestion] nvarchar(4000) null collate nocase,
  [ShowCaption] bit null, [RequiresValidity] bit null, [EnablingCondition] int null references [Attribute], [AlignRight] bit null, [ImageIndex] int null, [Image] int null references [File]);
create table [TableView] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Entity] int null references [Entity], [Name] nvarchar(4000) null collate nocase, [DynamicRowHeight] bit null, [ForegroundColor] int null references [Attribute], [BackgroundColor] int null references [Attribute]);
create table [TableViewColumn] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [TableView] int null references [TableView], [Name] nvarchar(4000) null collate nocase, [ExampleValue] nvarchar(4000) null collate nocase, [Attribute] int null references [Attribute], [EmbeddedTableView] int null references [TableView],
  [Width] int null, [FormatString] nvarchar(4000) null collate nocase, [FixedWidth] bit null, [Invisible] bit null, [SortingDirection] int null references [SortingDirection], [HorizontalAlignment] int null references [HorizontalAlignment]);
create table [UserEntryPoint] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Name] nvarchar(4000) null collate nocase, [User] int null references [User], [FormView] int null references [FormView], [StartingObjectLoid] uniqueidentifier null, [QuantityAttribute] int null references [Attribute],
  [ImageIndex] int null, [Image] int null references [File], [AutoStart] bit null, [ModelData] bit null);
create table [User] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [UserName] nvarchar(4000) null collate nocase, [FirstName] nvarchar(4000) null collate nocase, [LastName] nvarchar(4000) null collate nocase, [Fullname] nvarchar(4000) null collate nocase, [Comment] nvarchar(4000) null collate nocase,
  [PasswordHash] nvarchar(4000) null collate nocase, [PasswordSalt] nvarchar(4000) null collate nocase, [Hidden] bit null);
create table [Privilege] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Name] nvarchar(4000) null collate nocase);
create table [UserPrivilege] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [User] int null references [User], [Privilege] int null references [Privilege]);
create table [MigrationTask] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Name] nvarchar(4000) null collate nocase, [TechnicalName] nvarchar(4000) null collate nocase, [ClassName] nvarchar(4000) null collate nocase, [Description] nvarchar(4000) null collate nocase);
create table [MigrationTaskExecution] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [MigrationTaskRef] uniqueidentifier null references [MigrationTask]([Loid]), [MigrationTask] int null references [MigrationTask], [ExecutionStartedOn] datetime null, [ExecutionFinishedOn] datetime null);
create table [DataMigrationTask] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Name] nvarchar(4000) null collate nocase, [TechnicalName] nvarchar(4000) null collate nocase, [ClassName] nvarchar(4000) null collate nocase, [Description] nvarchar(4000) null collate nocase);
create table [DataMigrationTaskExecution] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [DataMigrationTaskRef] uniqueidentifier null references [DataMigrationTask]([Loid]), [DataMigrationTask] int null references [DataMigrationTask], [ExecutionStartedOn] datetime null, [ExecutionFinishedOn] datetime null);
create table [File] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [Name] nvarchar(4000) null collate nocase, [Extension] nvarchar(4000) null collate nocase, [Size] nvarchar(4000) null collate nocase, [Fullname] nvarchar(4000) null collate nocase, [Content] image null);
create table [ColumnConfiguration] ([Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null,
  [UserLoid] uniqueidentifier null, [TableLoid] uniqueidentifier null, [Fieldname] nvarchar(4000) null collate nocase, [Width] int null, [UserName] nvarchar(4000) null collate nocase,
  [TableViewName] nvarchar(4000) null collate nocase, [EntityNameOfTableView] nvarchar(4000) null collate nocase);

insert into [WidgetType] ([Loid], [Name], [TechnicalName]) select '', * from (values ('string', 'String'), ('text', 'TextBox'), ('integer', 'Integer'), ('real', 'Real'), ('boolean', 'Boolean'), ('yes/no', 'YesNo'),
  ('date', 'Date'), ('time', 'Time'), ('instant', 'Instant'), ('guid', 'Guid'), ('file', 'File'), ('image file', 'ImageFile'), ('image file toolbar', 'ImageFileToolbar'),
  ('reference', 'Reference'), ('references', 'References'), ('checkbox group', 'CheckboxGroup'), ('embedded form view', 'EmbeddedFormView'), ('label', 'Label'), ('panel', 'Panel'),
  ('url', 'Url'), ('e-mail address', 'EmailAddress'), ('phone number', 'PhoneNumber'), ('keyboard shortcut', 'KeyboardShortcut'), ('traffic light', 'TrafficLight'),
  ('geography map', 'GeographyMap'), ('geographies map', 'GeographiesMap'), ('behavior', 'Behavior'));
update [WidgetType] set [ClassName] = 'de.ixvivia.Charis.Widgets.' || [TechnicalName] || 'Widget', [SortKey] = [Id];

insert into [AttributeType] ([Loid], [Name], [TechnicalName], [SqliteType], [SqlServerType], [DefaultColumnWidth], [DefaultWidgetType])
  select '', t.column1, t.column2, t.column3, t.column4, t.column5, (select w.[Id] from [WidgetType] w where w.[TechnicalName] = t.column6) from (values
  ('string', 'String', 'nvarchar(4000) null collate nocase', 'nvarchar(4000) null', 150, 'String'),
  ('text', 'Text', 'nvarchar(4000) null collate nocase', 'nvarchar(max) null', 250, 'TextBox'),
  ('integer', 'Integer', 'int null', 'int null', 80, 'Integer'),
  ('real', 'Real', 'float null', 'float null', 100, 'Real'),
  ('boolean', 'Boolean', 'bit null', 'bit null', 60, 'Boolean'),
  ('date', 'Date', 'datetime null', 'date null', 100, 'Date'),
  ('time', 'Time', 'datetime null', 'time null', 80, 'Time'),
  ('instant', 'Instant', 'datetime null', 'datetime null', 140, 'Instant'),
  ('guid', 'Guid', 'uniqueidentifier null', 'uniqueidentifier null', 250, 'Guid'),
  ('file', 'File', 'int null', 'int null', 150, 'File'),
  ('binary', 'Binary', 'image null', 'varbinary(max) null', 80, null),
  ('reference by id', 'ReferenceById', 'int null', 'int null', 150, 'Reference'),
  ('reference by loid', 'ReferenceByLoid', 'uniqueidentifier null', 'uniqueidentifier null', 150, 'Reference'),
  ('references by id', 'ReferencesById', null, null, 150, 'References')) t;
insert into [SortingDirection] ([Loid], [Name]) values ('', 'ascending'), ('', 'descending');
insert into [HorizontalAlignment] ([Loid], [Name]) values ('', 'near'), ('', 'far'), ('', 'center');

insert into [Entity] ([Loid], [TechnicalName], [Name], [NameForPlural], [Hidden], [ModelData], [CopyModelData]) select '', * from (values
  ('Entity', 'entity', 'entities', 0, 0, 0), ('Attribute', 'attribute', 'attributes', 0, 0, 0), ('AttributeType', 'attribute type', 'attribute types', 0, 1, 1),
  ('WidgetType', 'widget type', 'widget types', 0, 1, 1), ('SortingDirection', 'sorting direction', 'sorting directions', 1, 1, 1), ('HorizontalAlignment', 'horizontal alignment', 'horizontal alignments', 1, 1, 1),
  ('FormView', 'form view', 'form views', 0, 0, 0), ('FormViewWidget', 'form view widget', 'form view widgets', 0, 0, 0), ('Behavior', 'behavior', 'behaviors', 0, 0, 0),
  ('ViewBehavior', 'view behavior', 'view behaviors', 0, 0, 0), ('TableView', 'table view', 'table views', 0, 0, 0), ('TableViewColumn', 'table view column', 'table view columns', 0, 0, 0),
  ('UserEntryPoint', 'entry point', 'entry points', 0, 0, 0), ('User', 'user', 'users', 1, 0, 0), ('Privilege', 'privilege', 'privileges', 1, 1, 1),
  ('UserPrivilege', 'user-privilege', 'user-privileges', 1, 0, 0), ('MigrationTask', 'migration task', 'migration tasks', 1, 0, 0),
  ('MigrationTaskExecution', 'migration task execution', 'migration task executions', 1, 0, 0), ('DataMigrationTask', 'data migration task', 'data migration tasks', 1, 1, 1),
  ('DataMigrationTaskExecution', 'data migration task execution', 'data migration task executions', 1, 0, 0), ('File', 'file', 'files', 1, 0, 0),
  ('ColumnConfiguration', 'column configuration', 'column configurations', 1, 0, 0));
update [Entity] set [SuperClass] = 'de.ixvivia.Charis.Objects.Objects.' || [TechnicalName], [SortKey] = [Id];

-- one attribute per column, typed by the declared type and the "references" of the column
insert into [Attribute] ([Loid], [Entity], [Name], [TechnicalName], [AttributeType], [ReferencedEntity], [SortKey])
  select '', e.[Id], c.[name], c.[name],
    (select t.[Id] from [AttributeType] t where t.[TechnicalName] = case when f.[table] = 'File' then 'File' when f.[table] is not null and lower(c.[type]) = 'int' then 'ReferenceById' when f.[table] is not null then 'ReferenceByLoid'
      else case lower(c.[type]) when 'int' then 'Integer' when 'bit' then 'Boolean' when 'float' then 'Real' when 'datetime' then 'Instant' when 'uniqueidentifier' then 'Guid' when 'image' then 'Binary' else 'String' end end),
    (select r.[Id] from [Entity] r where r.[TechnicalName] = f.[table]), e.[Id] * 100 + c.[cid]
  from [Entity] e join pragma_table_info(e.[TechnicalName]) c left join pragma_foreign_key_list(e.[TechnicalName]) f on f.[from] = c.[name]
  where c.[name] not in ('Id', 'Loid', 'CreatedOn', 'UpdatedOn', 'SortKey') order by e.[Id], c.[cid];
insert into [Attribute] ([Loid], [Entity], [Name], [TechnicalName], [AttributeType], [Transient], [RunCodeWhenChanged], [Inherited], [SortKey])
  select '', e.[Id], 'Password', 'Password', t.[Id], 1, 1, 1, e.[Id] * 100 + 99 from [Entity] e, [AttributeType] t where e.[TechnicalName] = 'User' and t.[TechnicalName] = 'String';
-- collections: the rows of the referenced entity whose inverse attribute holds this object's Id
insert into [Attribute] ([Loid], [Entity], [Name], [TechnicalName], [AttributeType], [ReferencedEntity], [InverseAttribute], [Inherited], [SortKey])
  select '', e.[Id], l.column2, l.column2, t.[Id], r.[Id], i.[Id], l.column4, e.[Id] * 100 + 90 + l.column5
  from (values ('Entity', 'Attributes', 'Attribute', null, 1), ('Entity', 'FormViews', 'FormView', null, 2), ('FormView', 'Widgets', 'FormViewWidget', null, 1),
    ('FormView', 'ViewBehaviors', 'ViewBehavior', null, 2), ('TableView', 'Columns', 'TableViewColumn', null, 1), ('User', 'Privileges', 'UserPrivilege', 1, 1)) l
  join [Entity] e on e.[TechnicalName] = l.column1 join [Entity] r on r.[TechnicalName] = l.column3 join [AttributeType] t on t.[TechnicalName] = 'ReferencesById'
  join [Attribute] i on i.[Entity] = r.[Id] and i.[TechnicalName] = case l.column3 when 'ViewBehavior' then 'FormView' else l.column1 end;
update [Attribute] set [Inherited] = 1 where [Entity] = (select [Id] from [Entity] where [TechnicalName] = 'User') and [TechnicalName] <> 'Hidden';
update [Entity] set [IdentifyingAttribute] = (select a.[Id] from [Attribute] a where a.[Entity] = [Entity].[Id] and a.[TechnicalName] in ('Name', 'UserName', 'Fieldname') order by a.[SortKey] limit 1);

insert into [FormView] ([Loid], [Entity], [Name], [SortKey]) select '', [Id], [Name], [Id] from [Entity];
insert into [TableView] ([Loid], [Entity], [Name], [SortKey]) select '', [Id], [NameForPlural], [Id] from [Entity];
insert into [TableViewColumn] ([Loid], [TableView], [Name], [Attribute], [Width], [SortKey])
  select '', v.[Id], a.[Name], a.[Id], t.[DefaultColumnWidth], a.[SortKey] from [Attribute] a join [TableView] v on v.[Entity] = a.[Entity] join [AttributeType] t on t.[Id] = a.[AttributeType]
  where t.[SqliteType] is not null and t.[TechnicalName] <> 'Binary' and coalesce(a.[Transient], 0) = 0;
insert into [FormViewWidget] ([Loid], [FormView], [Name], [Attribute], [AttributeType], [WidgetType], [TableView], [DetailsFormView], [SortKey])
  select '', f.[Id], a.[Name], a.[Id], a.[AttributeType], t.[DefaultWidgetType], (select v.[Id] from [TableView] v where v.[Entity] = a.[ReferencedEntity]),
    (select d.[Id] from [FormView] d where d.[Entity] = a.[ReferencedEntity]), a.[SortKey]
  from [Attribute] a join [FormView] f on f.[Entity] = a.[Entity] join [AttributeType] t on t.[Id] = a.[AttributeType] where t.[DefaultWidgetType] is not null;
update [FormViewWidget] set [ReadOnly] = 1, [Rows] = case (select a.[TechnicalName] from [Attribute] a where a.[Id] = [Attribute]) when 'PasswordHash' then 4 else 2 end
  where [Attribute] in (select [Id] from [Attribute] where [TechnicalName] in ('PasswordHash', 'PasswordSalt'));
update [FormViewWidget] set [WidgetType] = (select [Id] from [WidgetType] where [TechnicalName] = 'CheckboxGroup'),
  [TargetAttribute] = (select a.[Id] from [Attribute] a join [Entity] e on e.[Id] = a.[Entity] where e.[TechnicalName] = 'UserPrivilege' and a.[TechnicalName] = 'Privilege')
  where [Attribute] in (select [Id] from [Attribute] where [TechnicalName] = 'Privileges');

insert into [UserEntryPoint] ([Loid], [Name], [FormView], [ImageIndex], [SortKey])
  select '', e.[NameForPlural], f.[Id], l.column2, l.column3 from (values ('Entity', 3, 1), ('FormView', 2, 2), ('TableView', 11, 3), ('WidgetType', 33, 4), ('AttributeType', 34, 5), ('User', 4, 6)) l
  join [Entity] e on e.[TechnicalName] = l.column1 join [FormView] f on f.[Entity] = e.[Id];

-- fixed Loids and timestamps, so that the model database and every user database made from this script hold the same rows
update [AttributeType] set [Loid] = printf('00000001-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
update [WidgetType] set [Loid] = printf('00000002-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
update [SortingDirection] set [Loid] = printf('00000003-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
update [HorizontalAlignment] set [Loid] = printf('00000004-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
update [Entity] set [Loid] = printf('00000005-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
update [Attribute] set [Loid] = printf('00000006-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
update [FormView] set [Loid] = printf('00000007-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
update [FormViewWidget] set [Loid] = printf('00000008-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
update [TableView] set [Loid] = printf('00000009-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
update [TableViewColumn] set [Loid] = printf('0000000a-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
update [UserEntryPoint] set [Loid] = printf('0000000b-0000-4000-8000-%012x', [Id]), [CreatedOn] = '2026-01-01 00:00:00', [UpdatedOn] = '2026-01-01 00:00:00';
-- behaviours: a migration task (and a data migration task) runs from its form view, as the bootstrap runs it
insert into [Behavior] ([Loid], [Entity], [Name], [TechnicalName], [CreatedOn], [UpdatedOn], [SortKey])
  select printf('0000000c-0000-4000-8000-%012x', e.[Id]), e.[Id], 'run', 'Run', '2026-01-01 00:00:00', '2026-01-01 00:00:00', 1 from [Entity] e where e.[TechnicalName] in ('MigrationTask', 'DataMigrationTask');
insert into [ViewBehavior] ([Loid], [Behavior], [FormView], [CreatedOn], [UpdatedOn], [SortKey])
  select printf('0000000d-0000-4000-8000-%012x', b.[Id]), b.[Id], f.[Id], '2026-01-01 00:00:00', '2026-01-01 00:00:00', 1 from [Behavior] b join [FormView] f on f.[Entity] = b.[Entity] where b.[TechnicalName] = 'Run';
-- files: an entry point's image is drawn in the main window, so its form view shows it as an image with upload, show, download and delete
update [FormViewWidget] set [WidgetType] = (select [Id] from [WidgetType] where [TechnicalName] = 'ImageFileToolbar')
  where [Attribute] = (select a.[Id] from [Attribute] a join [Entity] e on e.[Id] = a.[Entity] where e.[TechnicalName] = 'UserEntryPoint' and a.[TechnicalName] = 'Image');
-- forms: the model-data entry points (window of F8) and the count of attributes on the entities entry point
update [UserEntryPoint] set [ModelData] = 1 where [Name] in ('widget types', 'attribute types');
update [UserEntryPoint] set [QuantityAttribute] = (select a.[Id] from [Attribute] a join [Entity] e on e.[Id] = a.[Entity] where e.[TechnicalName] = 'Entity' and a.[TechnicalName] = 'Attributes') where [Name] = 'entities';
