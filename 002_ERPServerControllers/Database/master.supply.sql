-- The invoice lines synced from SAP, offered for purchase until a purchase takes them (ISDOWNLOADED).
CREATE TABLE SAP_SYNC_ProductMaster (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    ItemNo VARCHAR(25), InvoiceNo VARCHAR(50), InvoiceDate VARCHAR(25), Customer NVARCHAR(200), PlantDescription NVARCHAR(200), Plant VARCHAR(25),
    Description NVARCHAR(200), Material VARCHAR(50), HSNCode VARCHAR(25), RefPONumber VARCHAR(50), InvoiceQty DECIMAL(18,2), Unit VARCHAR(25),
    ConvFactor VARCHAR(25), QtyInPCs DECIMAL(18,2), MRP DECIMAL(18,2), DocumentCurrency VARCHAR(10), Batch VARCHAR(50), ExpireDate VARCHAR(25),
    MFD VARCHAR(25), Rate VARCHAR(25), GrossAmount DECIMAL(18,2), Tax DECIMAL(18,2), SGST_UGST_Amount DECIMAL(18,2), SGST_UGST_Percentage VARCHAR(10),
    CGSTAmount DECIMAL(18,2), CGSTPercentage VARCHAR(10), IGSTAmount VARCHAR(25), IGSTPercentage VARCHAR(10), PrimaryDiscount DECIMAL(18,2),
    TaxableAmountItemWise DECIMAL(18,2), NetAmountItemWiseInclusiveTax DECIMAL(18,2), ISDOWNLOADED INT
)
GO
INSERT INTO SAP_SYNC_ProductMaster (ItemNo, InvoiceNo, InvoiceDate, Customer, Plant, Description, Material, InvoiceQty, Unit, QtyInPCs, MRP, Batch, Rate, GrossAmount, Tax, TaxableAmountItemWise, NetAmountItemWiseInclusiveTax, ISDOWNLOADED) VALUES ('10', 'SAP9001', '2026-01-09', N'Demo Trading', 'P100', N'Green Tea 500g', 'M001', 2, 'CS', 24, 500, 'S-01', '400', 9600, 1248, 9600, 10848, 0)
INSERT INTO SAP_SYNC_ProductMaster (ItemNo, InvoiceNo, InvoiceDate, Customer, Plant, Description, Material, InvoiceQty, Unit, QtyInPCs, MRP, Batch, Rate, GrossAmount, Tax, TaxableAmountItemWise, NetAmountItemWiseInclusiveTax, ISDOWNLOADED) VALUES ('20', 'SAP9001', '2026-01-09', N'Demo Trading', 'P100', N'Green Tea 500g', 'M001', 1, 'CS', 12, 500, 'S-02', '400', 4800, 624, 4800, 5424, 0)
GO
