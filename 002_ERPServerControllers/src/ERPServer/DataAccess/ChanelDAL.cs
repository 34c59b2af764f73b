/*
 * Lists, pages, saves and deletes channel rows, with every read starting from one shared column
 * list. There are separate lists for the "Channel" and "Segment" top levels and for the
 * sub-channels of one parent. One paged read runs against the central database by swapping in its
 * connection string. Saves stamp the row with the server time before SaveInDatabase writes it, and
 * GetChannelGroup returns the flat row set typed as ChannelHierarchy.
 */
using Dapper;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Channels (table CHANNEL, key ChannelCode): ChannelType "Channel" or "Segment" at the top,
    /// sub-channels under ParentChannelCode.
    /// </summary>
    public class ChanelDAL
    {
        private const string ChannelQuery = "SELECT [ChannelCode], [ChannelName], [Parent], [ParentChannelCode], [ChannelSubTypeCode], [ChannelSubTypeName], [ChannelType], [STATUS], [STAMP], [CreateBy], [UpdatedBy] FROM [dbo].[CHANNEL]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public ChanelDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getChanelList(ConnectingUser conUser)
        {
            // No filter is applied, so channels of every type and status come back.
            return _dbConnectionInfo.getList(conUser, ChannelQuery + " ORDER BY [ChannelName]");
        }

        public Task<FunctionResponse> getChanelParentList(ConnectingUser conUser)
        {
            // Only rows whose ChannelType is exactly "Channel" match; the type is sent as a
            // parameter.
            return _dbConnectionInfo.getList(conUser, ChannelQuery + " WHERE [ChannelType] = @ChannelType ORDER BY [ChannelName]", new { ChannelType = "Channel" });
        }

        public Task<FunctionResponse> getSegmentParentList(ConnectingUser conUser)
        {
            // Same query as getChanelParentList, but for the "Segment" type.
            return _dbConnectionInfo.getList(conUser, ChannelQuery + " WHERE [ChannelType] = @ChannelType ORDER BY [ChannelName]", new { ChannelType = "Segment" });
        }

        public Task<FunctionResponse> getChanelPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, ChannelQuery, currentPage, maxResultCount, sort, filters, "ChannelName");
        }

        /// <summary>
        /// The channels of the central database.
        /// </summary>
        public Task<FunctionResponse> getChanelPagedListForCentral(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // The new ConnectingUser carries only the central connection string, as its
            // userConnectionString; every other property is left at its default.
            var central = new ConnectingUser { userConnectionString = conUser.CentralConnectionString };
            return _dbConnectionInfo.getPagedList(central, ChannelQuery, currentPage, maxResultCount, sort, filters, "ChannelName");
        }

        public Task<FunctionResponse> getAllSubChannelPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters, string parentchannelcode)
        {
            // The parent filter goes into the base query, with parentchannelcode passed as its
            // parameter.
            return _dbConnectionInfo.getPagedList(conUser, ChannelQuery + " WHERE [ParentChannelCode] = @parentchannelcode", currentPage, maxResultCount, sort, filters, "ChannelName", new { parentchannelcode });
        }

        public Task<FunctionResponse> getChanel(ConnectingUser conUser, object queryObj)
        {
            // Typed as dynamic, so result carries the raw columns of the channel whose ChannelCode
            // was read from the body.
            return _dbConnectionInfo.getRecord<dynamic>(conUser, ChannelQuery + " WHERE [ChannelCode] = @ChannelCode", new { ChannelCode = RequestBody.Field(queryObj, "ChannelCode") }, "Channel not found");
        }

        public Task<FunctionResponse> saveChanel(ConnectingUser conUser, FunctionRequest<ChanelDto> param)
        {
            if (param?.data != null)
                param.data.STAMP = DateTime.Now;
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[CHANNEL]", "ChannelCode", "Channel");
        }

        public Task<FunctionResponse> deleteChannel(ConnectingUser conUser, FunctionRequest<ChanelDto> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Only ChannelCode is taken from data; 0 affected rows means no such channel
                // exists.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[CHANNEL] WHERE [ChannelCode] = @ChannelCode", new { queryObj.data.ChannelCode });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Channel not found" };
                return new FunctionResponse { status = "ok", result = "Channel deleted" };
            });
        }

        /// <summary>
        /// Every channel as a ChannelHierarchy, from which the controller grows the channel tree.
        /// </summary>
        public Task<FunctionResponse> GetChannelGroup(ConnectingUser conUser)
        {
            // Selects a narrower column set than ChannelQuery, with CreateBy renamed to CreatedBy
            // because Dapper maps columns to members by name.
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync<ChannelHierarchy>("SELECT [ChannelCode], [ChannelName], [ParentChannelCode], [ChannelSubTypeCode], [STATUS], [STAMP], [CreateBy] AS [CreatedBy], [UpdatedBy], [ChannelType] FROM [dbo].[CHANNEL]")
            });
        }
    }
}
