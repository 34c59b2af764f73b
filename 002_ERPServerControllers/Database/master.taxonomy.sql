-- The brand catalog of the master database: a brand's image (a file under Uploads/BrandImages)
-- and its description, read signed out by api/get-brand-image-by-id.
CREATE TABLE [dbo].[CATALOG_MASTER] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [brand_code] VARCHAR(50) NULL,
    [image_path] NVARCHAR(300) NULL,
    [brand_description] NVARCHAR(1000) NULL,
    [added_date] DATETIME NULL,
    [added_by] VARCHAR(50) NULL,
    [updated_date] DATETIME NULL,
    [updated_by] VARCHAR(50) NULL
)
GO
