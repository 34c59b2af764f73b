-- The tables of the imports from Excel (ImportMasterController, ImportCustomerController,
-- ImportMenuitemController, ExcelImportConfigController); runs after company.sql (MENUITEM).
-- The catalogue import's staging rows, one a line of the uploaded .csv.
CREATE TABLE [dbo].[MENUITEM_EXCEL_DUMP] (
    [MCODE] VARCHAR(50) NULL,
    [EntryDate] DATETIME NULL,
    [ProductsBrands] NVARCHAR(200) NULL,
    [Vertical] NVARCHAR(200) NULL,
    [Divisions] NVARCHAR(200) NULL,
    [ItemName] NVARCHAR(200) NULL,
    [UnicodeItemName] NVARCHAR(200) NULL,
    [Manufacturer] NVARCHAR(200) NULL,
    [ItemAlias] NVARCHAR(200) NULL,
    [ProductType] NVARCHAR(200) NULL,
    [Phone] NVARCHAR(200) NULL,
    [Weighable] NVARCHAR(200) NULL,
    [Discount] NVARCHAR(200) NULL,
    [Status] NVARCHAR(200) NULL,
    [ItemShortName] NVARCHAR(200) NULL,
    [LandingCost] NVARCHAR(200) NULL,
    [MRP] NVARCHAR(200) NULL,
    [PurNet] DECIMAL(18,2) NULL,
    [PackedPrice] NVARCHAR(200) NULL,
    [Selling] DECIMAL(18,2) NULL,
    [ISBN] NVARCHAR(200) NULL,
    [Yop] NVARCHAR(200) NULL,
    [Author] NVARCHAR(200) NULL,
    [TotalPages] NVARCHAR(200) NULL,
    [ExpiryDate] NVARCHAR(200) NULL,
    [ShowOnlineStore] NVARCHAR(200) NULL,
    [BEM] NVARCHAR(200) NULL,
    [GSTRate] NVARCHAR(200) NULL,
    [HSNCode] NVARCHAR(200) NULL,
    [PurchaseAbatement] NVARCHAR(200) NULL,
    [SalesAbatement] NVARCHAR(200) NULL,
    [PurchaseGSTOn] NVARCHAR(200) NULL,
    [SalesGSTOn] NVARCHAR(200) NULL,
    [IsExempted] NVARCHAR(200) NULL,
    [TaxType] NVARCHAR(200) NULL,
    [ImageUpload] NVARCHAR(200) NULL,
    [ItemOpenType] NVARCHAR(200) NULL,
    [Weight] NVARCHAR(200) NULL,
    [Supplier] NVARCHAR(200) NULL,
    [StorePickUp] NVARCHAR(200) NULL,
    [InclusiveOfTax] NVARCHAR(200) NULL,
    [BatchExpiry] NVARCHAR(200) NULL,
    [MfgDate] NVARCHAR(200) NULL,
    [DigitsAfterDecimal] NVARCHAR(200) NULL,
    [ItemPreparation] NVARCHAR(200) NULL,
    [RepackConvers] NVARCHAR(200) NULL,
    [Description] NVARCHAR(200) NULL,
    [BaseUOMVolume] NVARCHAR(200) NULL,
    [BaseUOM] NVARCHAR(200) NULL,
    [SubUOMVolume] NVARCHAR(200) NULL,
    [SubUOM] NVARCHAR(200) NULL
)
GO
-- The sheet of an Excel workbook linked as a table, that the catalogue import's item step reads.
CREATE TABLE [dbo].[Sheet1$] (
    [Main Group] NVARCHAR(200) NULL,
    [Main Category] NVARCHAR(200) NULL,
    [Sub Category] NVARCHAR(200) NULL,
    [Super Category] NVARCHAR(200) NULL,
    [Item Code] NVARCHAR(200) NULL,
    [Item Description] NVARCHAR(200) NULL,
    [Barcode] NVARCHAR(200) NULL,
    [Colour] NVARCHAR(200) NULL,
    [Size] NVARCHAR(200) NULL,
    [Materials] NVARCHAR(200) NULL,
    [Gender] NVARCHAR(200) NULL,
    [Season] NVARCHAR(200) NULL,
    [Measurement] NVARCHAR(200) NULL,
    [Qty] DECIMAL(18,2) NULL,
    [P-Rate] DECIMAL(18,2) NULL,
    [Ex-Rate] DECIMAL(18,2) NULL,
    [MRP] DECIMAL(18,2) NULL,
    [MCAT] NVARCHAR(200) NULL,
    [VAT] DECIMAL(18,2) NULL
)
GO
CREATE TABLE [dbo].[PRODUCT_MARGIN] (
    [MCODE] VARCHAR(25) NOT NULL,
    [BATCHCODE] VARCHAR(50) NULL,
    [PARTYTYPE] VARCHAR(50) NULL,
    [MARGINPERCENT] FLOAT NULL,
    [MARGINTYPE] VARCHAR(50) NULL,
    [PRODUCTMARGINTYPE] VARCHAR(50) NULL
)
GO
CREATE TABLE [dbo].[EXCEL_IMPORT_CONFIG] (
    [ID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [IMPORTNAME] NVARCHAR(100) NOT NULL,
    [SHEETNAME] NVARCHAR(100) NULL,
    [COLUMNNAME] NVARCHAR(100) NOT NULL,
    [DATATYPE] VARCHAR(50) NULL,
    [ISMANDATORY] INT NULL,
    [SORTORDER] INT NULL
)
GO
CREATE TABLE [dbo].[WARRANTY_INFO] (
    [ID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [VCHRNO] VARCHAR(25) NOT NULL,
    [MCODE] VARCHAR(25) NULL,
    [SERIALNO] VARCHAR(100) NULL,
    [IMAGEPATH] NVARCHAR(500) NULL,
    [EDATE] DATETIME NULL
)
GO
CREATE TABLE [dbo].[EXPIREDDAMAGED] (
    [MCODE] VARCHAR(25) NOT NULL,
    [BATCH] VARCHAR(50) NULL,
    [QUANTITY] DECIMAL(18,2) NULL,
    [TYPE] VARCHAR(25) NULL,
    [REMARKS] NVARCHAR(200) NULL,
    [COMPANYID] VARCHAR(50) NULL,
    [EDATE] DATETIME NULL
)
GO
