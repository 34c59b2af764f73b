/*
 * Sets up and starts the web server. The JwtIssuerOptions configuration section feeds both the
 * options used to sign new tokens and the rules used to check incoming bearer tokens, and one
 * symmetric key object is shared between them. The data-access and engine classes are then
 * registered for constructor injection, along with SignalR and Newtonsoft-based controllers. The
 * built app puts authentication ahead of authorization, then serves the controllers and the
 * notification hub until shutdown.
 */
using System.Text;
using ERPServer.DataAccess;
using ERPServer.Helpers;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Serialization;

var builder = WebApplication.CreateBuilder(args);

var jwtSection = builder.Configuration.GetSection(nameof(JwtIssuerOptions));
// The secret is turned into UTF-8 bytes when the program starts. If TokenSecretKey is absent, the
// indexer returns null and GetBytes throws, so the server never starts.
var signingKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtSection[nameof(JwtIssuerOptions.TokenSecretKey)]));
// This lambda runs the first time the options are resolved, not here. SigningCredentials is not
// bound from configuration, so it is set after Bind, using the same key instance that validation
// uses. Tokens signed with these options therefore pass the bearer check below.
builder.Services.Configure<JwtIssuerOptions>(options =>
{
    jwtSection.Bind(options);
    options.SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256);
});
// Makes bearer tokens the default scheme. Issuer and audience are read from the same section the
// token issuer binds, so an issued token matches both checks.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
{
    options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidIssuer = jwtSection[nameof(JwtIssuerOptions.Issuer)],
        ValidAudience = jwtSection[nameof(JwtIssuerOptions.Audience)],
        IssuerSigningKey = signingKey,
    };
});

// Gives injected classes access to the current request's HttpContext.
builder.Services.AddHttpContextAccessor();
builder.Services.AddMemoryCache();
// Singletons are created once and shared by every request. Whatever AppState and DbConnectionInfo
// hold is therefore seen by all users at the same time.
builder.Services.AddSingleton<IInitialDal, InitialDal>();
builder.Services.AddSingleton<AppState>();
builder.Services.AddSingleton<DbConnectionInfo>();
// Transient registrations produce a new instance on each resolve, so fields set on one request's
// instance do not carry over to another request.
builder.Services.AddTransient<IConnectionDbInfo, ConnectionDbInfo>();
builder.Services.AddTransient<CommonMethods>();
builder.Services.AddTransient<Login>();
builder.Services.AddTransient<UserManagerDal>();
builder.Services.AddTransient<RoleDataAccess>();
builder.Services.AddTransient<CompanyInfoDal>();
builder.Services.AddTransient<UnitDal>();
builder.Services.AddTransient<WarehouseDal>();
builder.Services.AddTransient<StateDAL>();
builder.Services.AddTransient<CostCenterDal>();
builder.Services.AddTransient<OccupationDal>();
builder.Services.AddTransient<DesignationDal>();
builder.Services.AddTransient<SalesCalculation>();
builder.Services.AddTransient<SAPFTPHelperDal>();
// The hub class is registered for injection, and AddSignalR supplies the hub runtime that MapHub
// relies on below.
builder.Services.AddTransient<ERPServer.DataAccess.Notification.NotificationHub>();
builder.Services.AddSignalR();
builder.Services.AddTransient<ClaimTypeDAL>();
builder.Services.AddTransient<NoticeDAL>();
builder.Services.AddTransient<PosNotificationDAL>();
builder.Services.AddTransient<StudyMaterialDAL>();
builder.Services.AddTransient<AchievementDAL>();
builder.Services.AddTransient<IncentiveDAL>();
builder.Services.AddTransient<NormsSettingDAL>();
builder.Services.AddTransient<LeaveMasterDAL>();
builder.Services.AddTransient<JobCardDAL>();
builder.Services.AddTransient<ImportFileHelperDAL>();
builder.Services.AddTransient<ImportMasterDAL>();
builder.Services.AddTransient<ExcelImportConfigDal>();
builder.Services.AddTransient<Application.Service.FileService.IFileService, Application.Service.FileService.FileService>();
builder.Services.AddTransient<JournalDal>();
builder.Services.AddTransient<OpeningDal>();
builder.Services.AddTransient<BankReconciliationDAL>();
builder.Services.AddTransient<VoucherLatePostingDAL>();
builder.Services.AddTransient<VoucherTrackingDAL>();
builder.Services.AddTransient<ExpensesVoucherDal>();
builder.Services.AddTransient<ChalanSeriesDAL>();
builder.Services.AddTransient<PartyDal>();
builder.Services.AddTransient<TenderDAL>();
builder.Services.AddTransient<TenderTypeDAL>();
builder.Services.AddTransient<DayCloseDAL>();
builder.Services.AddTransient<GetDropDownListDal>();
builder.Services.AddTransient<SchemeDAL>();
builder.Services.AddTransient<SchemeSettingDal>();
builder.Services.AddTransient<MemberSchemeDal>();
builder.Services.AddTransient<MembershipDal>();
builder.Services.AddTransient<PointSettingDal>();
// SchemeService takes a DMS_Scheme in its constructor, so DMS_Scheme has to be registered for
// ISchemeService to resolve.
builder.Services.AddTransient<ImsPosLibraryCore.BusinessModels.DMS_Scheme.DMS_Scheme>();
builder.Services.AddTransient<SchemeEngine.SchemeCalculaionLib>();
builder.Services.AddTransient<SchemeEngine.Interface.ISchemeService, SchemeEngine.SchemeService>();
builder.Services.AddTransient<BrandPricingDal>();
builder.Services.AddTransient<CompanyWiseSellingRateDAL>();
builder.Services.AddTransient<ContractPricingDAL>();
builder.Services.AddTransient<BulkPriceChangeDAL>();
builder.Services.AddTransient<TaxDAL>();
builder.Services.AddTransient<ReportDal>();
// A request for the report interface is forwarded to the concrete ReportDal registration. Because
// that registration is transient, each resolve of either type gives a new ReportDal.
builder.Services.AddTransient<ReportLibrary.Interface.IReportLibraryService>(services => services.GetRequiredService<ReportDal>());
builder.Services.AddTransient<ReportLibrary.ReportProcessLibrary>();
builder.Services.AddTransient<DefaultReportFormatDAL>();
builder.Services.AddTransient<PrintDataAccess>();
builder.Services.AddTransient<ImsPosLibraryCore.Common.PdfConverter>();
builder.Services.AddTransient<DashBoardDAL>();
builder.Services.AddTransient<RouteMasterDAL>();
builder.Services.AddTransient<LoadChartDAL>();
builder.Services.AddTransient<ScheduleDAL>();
builder.Services.AddTransient<OutletMappingDAL>();
builder.Services.AddTransient<GeoLocationTrackingDAL>();
builder.Services.AddTransient<MercendizerDAL>();
builder.Services.AddTransient<VehicleRegistryDAL>();
builder.Services.AddTransient<LocationDAL>();
builder.Services.AddTransient<StockistDAL>();
builder.Services.AddTransient<ProductHierarchyDAL>();
builder.Services.AddTransient<CategoryDAL>();
builder.Services.AddTransient<BrandDAL>();
builder.Services.AddTransient<BrandTypeDAL>();
builder.Services.AddTransient<ProductColorDAL>();
builder.Services.AddTransient<ProductSizeDAL>();
builder.Services.AddTransient<ProductVolumeDal>();
builder.Services.AddTransient<PTypeDal>();
builder.Services.AddTransient<AccountDal>();
builder.Services.AddTransient<DivisionDal>();
builder.Services.AddTransient<BranchDAL>();
builder.Services.AddTransient<MultiBusinessDAL>();
builder.Services.AddTransient<SalesTerminalDal>();
builder.Services.AddTransient<TerminalCategoryDal>();
builder.Services.AddTransient<UtilityDAL>();
builder.Services.AddTransient<DefaultValueDAL>();
builder.Services.AddTransient<CurrentDateDal>();
builder.Services.AddTransient<DateMitiDAL>();
builder.Services.AddTransient<CalrilinDAL>();
builder.Services.AddTransient<SalesmanDAL>();
builder.Services.AddTransient<SalesmanTypeDAL>();
builder.Services.AddTransient<SalesHierarchyDAL>();
builder.Services.AddTransient<SalesOrganizationDAL>();
builder.Services.AddTransient<SalesAreaDAL>();
builder.Services.AddTransient<SalesAreaTypeDAL>();
builder.Services.AddTransient<AreaMasterDal>();
builder.Services.AddTransient<OrganizationHierarchyDAL>();
builder.Services.AddTransient<OrganizationTypeDAL>();
builder.Services.AddTransient<GeographicalHierarchyDAL>();
builder.Services.AddTransient<ChanelDAL>();
builder.Services.AddTransient<HOPerformaInvoiceDAL>();
builder.Services.AddTransient<IndentDAL>();
builder.Services.AddTransient<DispatchListDal>();
builder.Services.AddTransient<ConsumptionDAL>();
builder.Services.AddTransient<StockSettlementDal>();
builder.Services.AddTransient<FreeStockDAL>();
builder.Services.AddTransient<ProductDal>();
builder.Services.AddTransient<ProductWiseDAL>();
builder.Services.AddTransient<BatchPriceDAL>();
builder.Services.AddTransient<BatchidDal>();
builder.Services.AddTransient<BarcodePrintingDAL>();
builder.Services.AddTransient<ItemLocationDAL>();
builder.Services.AddTransient<CounterProductDal>();
builder.Services.AddTransient<MenuItemAttributesDAL>();
builder.Services.AddTransient<CommonDal>();
// Answers keep the property names as the models spell them, as the routes that send JSON text do.
builder.Services.AddControllers().AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new DefaultContractResolver());

// Build fixes the service list, so every registration has to be made above this line.
var app = builder.Build();
// Authentication has to run before authorization. It builds the user from the bearer token, and
// authorization then checks that user. In the reverse order, protected routes would see an
// anonymous user.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
// SignalR clients connect at this path.
app.MapHub<ERPServer.DataAccess.Notification.NotificationHub>("/notificationHub");
// Run blocks until the host shuts down.
app.Run();

public partial class Program
{
}
