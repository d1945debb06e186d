create table [File] ([Id] int identity(1,1) not null primary key, [Loid] uniqueidentifier not null, [CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null, [Name] nvarchar(4000) null, [Extension] nvarchar(4000) null, [Size] nvarchar(4000) null, [Fullname] nvarchar(4000) null, [Content] image null)
GO
