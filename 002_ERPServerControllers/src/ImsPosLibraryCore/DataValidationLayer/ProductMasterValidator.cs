/*
 * Checks a product before it is saved and answers with a FunctionResponse: status "error" with the
 * first rule that fails as result, or "ok". The code checks are COUNT queries on MENUITEM over one
 * connection opened with the ProductSaveAndUpdate connection string, and a database exception
 * becomes an error answer carrying its message.
 */
using System;
using System.Data.SqlClient;
using Dapper;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;

namespace ImsPosLibraryCore.DataValidationLayer
{
    /// <summary>
    /// Checks a group or item before it is saved: a name; on "add" an item code not in use, on
    /// an edit one that is; a menu code that no other group or item holds.
    /// </summary>
    public class ProductMasterValidator
    {
        private readonly ProductSaveAndUpdate _productSaveAndUpdate;

        public ProductMasterValidator(ProductSaveAndUpdate productSaveAndUpdate)
        {
            _productSaveAndUpdate = productSaveAndUpdate;
        }

        public FunctionResponse ValidateProduct(Product product, string mode, ConnectingUser user)
        {
            if (product == null)
                return Error("No product to save");
            // Mode is compared ignoring case, and every mode other than "add" is treated as an
            // edit.
            bool add = string.Equals(mode, "add", StringComparison.OrdinalIgnoreCase);
            if (add && string.IsNullOrWhiteSpace(product.DESCA))
                return Error("The description is required");
            if (!add && string.IsNullOrEmpty(product.MCODE))
                return Error("The item code is required");
            try
            {
                using (var con = new SqlConnection(_productSaveAndUpdate.ConnString))
                {
                    // Without an item code, exists stays false and no query runs, so an add with
                    // no code passes this step; an edit without one was already turned back above.
                    bool exists = !string.IsNullOrEmpty(product.MCODE)
                        && con.ExecuteScalar<int>("SELECT COUNT(*) FROM [dbo].[MENUITEM] WHERE [MCODE] = @MCODE", new { product.MCODE }) > 0;
                    if (add && exists)
                        return Error("Item code " + product.MCODE + " already exists");
                    if (!add && !exists)
                        return Error("Product " + product.MCODE + " not found");
                    // The item's own row is left out of the count; on an add with no code, ISNULL
                    // turns the test into MCODE <> '', so any item holding that menu code counts.
                    if (!string.IsNullOrEmpty(product.MENUCODE)
                        && con.ExecuteScalar<int>("SELECT COUNT(*) FROM [dbo].[MENUITEM] WHERE [MENUCODE] = @MENUCODE AND [MCODE] <> ISNULL(@MCODE, '')", new { product.MENUCODE, product.MCODE }) > 0)
                        return Error("Menu code " + product.MENUCODE + " is already used");
                }
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
            return new FunctionResponse { status = "ok", result = "Product is valid" };
        }

        private static FunctionResponse Error(string message)
        {
            return new FunctionResponse { status = "error", result = message };
        }
    }
}
