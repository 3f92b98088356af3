-- System tables of the built-in database (connection key edoc2v5), MariaDB.
-- Column names equal the entity property names; the library never creates these tables.

CREATE TABLE IF NOT EXISTS `c_form` (
  `Id` varchar(100) NOT NULL,
  `FormName` varchar(500) NULL,
  `Description` varchar(500) NULL,
  `Remark` varchar(500) NULL,
  `Contents` longtext NULL,
  `TableName` varchar(500) NULL,
  `Theme` varchar(500) NULL,
  `Style` varchar(500) NULL,
  `Assembly` varchar(100) NULL,
  `JsExtend` longtext NULL,
  `Readonly` int NOT NULL DEFAULT 0,
  `RequiredMark` int NOT NULL DEFAULT 0,
  `ChartTheme` varchar(500) NULL,
  `DataSourceType` int NOT NULL DEFAULT 0,
  `PublishStatus` int NOT NULL DEFAULT 0,
  `GroupId` varchar(100) NULL,
  `OnLoadBefore` longtext NULL,
  `OnLoaded` longtext NULL,
  `PublicExtend` longtext NULL,
  `PublicCss` longtext NULL,
  `FormSettingId` varchar(100) NULL,
  `FormVer` int NOT NULL DEFAULT 0,
  `VerRemark` varchar(500) NULL,
  `PageType` int NOT NULL DEFAULT 0,
  `PrimaryKey` varchar(100) NULL,
  `ConnStringKey` varchar(100) NULL,
  `Resources` longtext NULL,
  `CreatorId` varchar(100) NULL,
  `CreateTime` datetime NOT NULL,
  `ModifiedTime` datetime NULL,
  `FormType` int NOT NULL DEFAULT 0,
  PRIMARY KEY (`Id`),
  KEY `ix_c_form_setting` (`FormSettingId`, `PageType`),
  KEY `ix_c_form_group` (`GroupId`),
  KEY `ix_c_form_table` (`TableName`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_formsetting` (
  `Id` varchar(100) NOT NULL,
  `FormId` varchar(100) NOT NULL,
  `FormVer` int NOT NULL DEFAULT 0,
  `VerRemark` varchar(500) NULL,
  `PcContents` longtext NULL,
  `MbContents` longtext NULL,
  `Controls` longtext NULL,
  `CreateId` varchar(100) NULL,
  `CreateTime` datetime NOT NULL,
  `UpdateId` varchar(100) NULL,
  `UpdateTime` datetime NOT NULL,
  `FormName` varchar(500) NULL,
  `Description` varchar(500) NULL,
  `TableName` varchar(500) NULL,
  `Theme` varchar(500) NULL,
  `Style` varchar(500) NULL,
  `Assembly` varchar(100) NULL,
  `JsExtend` longtext NULL,
  `ChartTheme` varchar(500) NULL,
  `OnLoadBefore` longtext NULL,
  `OnLoaded` longtext NULL,
  `PublicExtend` longtext NULL,
  `PublicCss` longtext NULL,
  `PrimaryKey` varchar(100) NULL,
  `ConnStringKey` varchar(100) NULL,
  `Resources` longtext NULL,
  `Readonly` int NOT NULL DEFAULT 0,
  `RequiredMark` int NOT NULL DEFAULT 0,
  `DataSourceType` int NOT NULL DEFAULT 0,
  `PublishStatus` int NOT NULL DEFAULT 0,
  `GroupId` varchar(100) NULL,
  `FormType` int NOT NULL DEFAULT 0,
  PRIMARY KEY (`Id`),
  UNIQUE KEY `ux_c_formsetting_version` (`FormId`, `FormVer`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_formgroup` (
  `Id` varchar(100) NOT NULL,
  `GroupName` varchar(500) NULL,
  `GroupNo` varchar(100) NULL,
  `GroupType` int NOT NULL DEFAULT 0,
  `RootId` varchar(100) NULL,
  `ParentId` varchar(100) NULL,
  `AppId` varchar(100) NULL,
  `PublishStatus` int NOT NULL DEFAULT 0,
  `CreatorId` varchar(100) NULL,
  `CreateTime` datetime NOT NULL,
  `ModifiedTime` datetime NOT NULL,
  PRIMARY KEY (`Id`),
  KEY `ix_c_formgroup_root` (`RootId`),
  KEY `ix_c_formgroup_app` (`AppId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_formgroupshare` (
  `GroupId` varchar(100) NOT NULL,
  `ShareGroupId` varchar(100) NOT NULL,
  PRIMARY KEY (`GroupId`, `ShareGroupId`),
  KEY `ix_c_formgroupshare_to` (`ShareGroupId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_attachment` (
  `Id` varchar(100) NOT NULL,
  `RefId` varchar(100) NULL,
  `ControlId` varchar(100) NULL,
  `FileId` int NOT NULL DEFAULT 0,
  `Name` varchar(500) NULL,
  `Remark` varchar(500) NULL,
  `FileType` varchar(100) NULL,
  PRIMARY KEY (`Id`),
  KEY `ix_c_attachment_control` (`RefId`, `ControlId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_clipboard` (
  `Id` varchar(100) NOT NULL,
  `Contents` longtext NULL,
  `CreateId` varchar(100) NULL,
  `FormGroupId` varchar(100) NULL,
  `Platform` varchar(100) NULL,
  PRIMARY KEY (`Id`),
  KEY `ix_c_clipboard_user` (`CreateId`, `Platform`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_customformlayout` (
  `Id` varchar(100) NOT NULL,
  `CreatorId` varchar(100) NULL,
  `ModifierId` varchar(100) NULL,
  `LayoutName` varchar(500) NULL,
  `LayoutCode` longtext NULL,
  `CreateTime` datetime NOT NULL,
  `ModifiedTime` datetime NOT NULL,
  `Remarks` varchar(500) NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_databasesource` (
  `Id` varchar(100) NOT NULL,
  `GroupId` varchar(100) NULL,
  PRIMARY KEY (`Id`),
  KEY `ix_c_databasesource_group` (`GroupId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_extend` (
  `Id` varchar(100) NOT NULL,
  `Name` varchar(500) NULL,
  `AssemblyName` varchar(500) NULL,
  `ClassName` varchar(500) NULL,
  `ModifyTime` datetime NOT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_jsextend` (
  `Id` varchar(100) NOT NULL,
  `Name` varchar(500) NULL,
  `ScriptsPath` varchar(500) NULL,
  `ModifiedTime` datetime NOT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_extendsqlexecute` (
  `Id` varchar(100) NOT NULL,
  `Key` varchar(100) NULL,
  `GroupId` varchar(100) NULL,
  `Sql` longtext NULL,
  `ConString` varchar(100) NULL,
  `ExeuteType` int NOT NULL DEFAULT 0,
  PRIMARY KEY (`Id`),
  KEY `ix_c_extendsqlexecute_key` (`Key`, `GroupId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_fileresources` (
  `Id` varchar(100) NOT NULL,
  `ParentId` varchar(100) NULL,
  `FolderName` varchar(500) NULL,
  `FormGroupId` varchar(100) NULL,
  `IsSystem` varchar(100) NULL,
  `CreateId` varchar(100) NULL,
  `CreateTime` datetime NOT NULL,
  `ModifyId` varchar(100) NULL,
  `ModifyTime` datetime NOT NULL,
  PRIMARY KEY (`Id`),
  KEY `ix_c_fileresources_parent` (`ParentId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_fileresourcesdetail` (
  `Id` varchar(100) NOT NULL,
  `FolderId` varchar(100) NULL,
  `FileName` varchar(500) NULL,
  `FileSize` bigint NOT NULL DEFAULT 0,
  `FileType` varchar(100) NULL,
  `GroupId` varchar(100) NULL,
  `CreateId` varchar(100) NULL,
  `CreateTime` datetime NOT NULL,
  `ModifyId` varchar(100) NULL,
  `ModifyTime` datetime NOT NULL,
  `StoragePath` varchar(500) NULL,
  `FilePath` varchar(500) NULL,
  PRIMARY KEY (`Id`),
  KEY `ix_c_fileresourcesdetail_folder` (`FolderId`),
  KEY `ix_c_fileresourcesdetail_group` (`GroupId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_formtemplate` (
  `Id` varchar(100) NOT NULL,
  `TemplateName` varchar(500) NULL,
  `TemplateCode` varchar(500) NULL,
  `ParentId` varchar(100) NULL,
  `CreateTime` datetime NOT NULL,
  `ModifiedTime` datetime NOT NULL,
  `CreatorId` varchar(100) NULL,
  `ModifiedId` varchar(100) NULL,
  `CreatorOperatorName` varchar(500) NULL,
  `ModifiedfyOperatorName` varchar(500) NULL,
  `TemplateSize` bigint NOT NULL DEFAULT 0,
  `IsSystem` varchar(100) NULL,
  PRIMARY KEY (`Id`),
  KEY `ix_c_formtemplate_parent` (`ParentId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_templatefile` (
  `Id` varchar(100) NOT NULL,
  `Template_Id` varchar(100) NULL,
  `FileId` varchar(100) NULL,
  `FileSize` bigint NOT NULL DEFAULT 0,
  `Configure` longtext NULL,
  `CreateTime` datetime NOT NULL,
  `ModifiedTime` datetime NOT NULL,
  `CreatorID` int NOT NULL DEFAULT 0,
  `ModifiedID` int NOT NULL DEFAULT 0,
  `FileName` varchar(500) NULL,
  `Template_Name` varchar(500) NULL,
  `FolderId` varchar(100) NULL,
  `Template_Code` varchar(500) NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_language` (
  `Id` varchar(100) NOT NULL,
  `LangKey` varchar(100) NULL,
  `Cn` varchar(500) NULL,
  `Tw` varchar(500) NULL,
  `En` varchar(500) NULL,
  `Ja` varchar(500) NULL,
  `GroupId` varchar(100) NULL,
  `CreateTime` datetime NOT NULL,
  `CreatorId` varchar(100) NULL,
  `ModifiedTime` datetime NOT NULL,
  `ModifierId` varchar(100) NULL,
  PRIMARY KEY (`Id`),
  KEY `ix_c_language_key` (`LangKey`),
  KEY `ix_c_language_group` (`GroupId`),
  KEY `ix_c_language_modified` (`ModifiedTime`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `c_staticdatasource` (
  `Id` varchar(100) NOT NULL,
  `DataSourceItems` longtext NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The metadata root group (Utility.MetaDataGroupId): metadata types are forms under it.
INSERT IGNORE INTO `c_formgroup` (`Id`, `GroupName`, `GroupType`, `RootId`, `PublishStatus`, `CreateTime`, `ModifiedTime`)
VALUES ('52c689db-197d-4fa5-8898-e4b9226d2b8e', 'MetaData', 0, '', 1, NOW(), NOW());
