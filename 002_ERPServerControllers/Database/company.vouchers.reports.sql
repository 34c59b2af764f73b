-- The voucher of the report jobs (issue 26): in a script of its own, named to run after the scripts
-- that make TRNMAIN, TRNPROD, TRNTRAN and MENUITEM (company.reports.sql runs before them).
INSERT INTO [dbo].[RMD_ACLIST] ([ACID], [ACNAME], [PARENT], [TYPE], [LEVELS]) VALUES ('AT2601', N'Report Party 26', 'AT', 'A', 2)
INSERT INTO [dbo].[RMD_ACLIST] ([ACID], [ACNAME], [PARENT], [TYPE], [LEVELS]) VALUES ('DI2601', N'Report Sales 26', 'DI', 'A', 2)
INSERT INTO [dbo].[MENUITEM] ([MCODE], [DESCA], [RATE_A], [MRP], [TYPE]) VALUES ('M2601', N'Report Tea 26', 250, 275, 'A')
INSERT INTO [dbo].[TRNMAIN] ([VCHRNO], [DIVISION], [PhiscalID], [TRNDATE], [BILLTO], [NETAMNT], [PRINTCOUNT], [PARAC]) VALUES ('TI2601-MMX-82/83', 'MMX', '82/83', '2025-08-20 00:00:00.000', N'Report Party 26', 500, 0, 'AT2601')
INSERT INTO [dbo].[TRNPROD] ([VCHRNO], [MCODE], [WAREHOUSE], [QUANTITY], [RATE], [AMOUNT], [REALQTY_IN], [RealQty]) VALUES ('TI2601-MMX-82/83', 'M2601', 'Main Store', 2, 250, 500, 0, 2)
INSERT INTO [dbo].[TRNTRAN] ([VCHRNO], [A_ACID], [DRAMNT], [CRAMNT]) VALUES ('TI2601-MMX-82/83', 'AT2601', 500, 0)
INSERT INTO [dbo].[TRNTRAN] ([VCHRNO], [A_ACID], [DRAMNT], [CRAMNT]) VALUES ('TI2601-MMX-82/83', 'DI2601', 0, 500)
GO
