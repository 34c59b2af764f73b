/*
 * Shared store for group tables (GroupId, GroupName) with an entry table whose rows each belong to
 * one group. Each instance is set up with its table names, code and name columns, and label. Every
 * statement is built from these names, with values sent as parameters. Get reads the groups and
 * then runs one entry query per group. Save rewrites a group and all its entries in one
 * transaction. The deletes decide "not found" from the number of rows affected.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The shared work of the colour, size and volume groups: a group table (GroupId, GroupName)
    /// and an entry table (GroupId, code, name) whose rows belong to one group.
    /// </summary>
    internal class ProductGroupStore
    {
        private readonly DbConnectionInfo _dbConnectionInfo;
        /// <summary>
        /// The table names arrive with their own brackets. The code and name columns arrive without
        /// them and are wrapped in [ ] wherever they are used. The label starts each message.
        /// </summary>
        private readonly string _groupTable, _entryTable, _code, _name, _label;

        public ProductGroupStore(DbConnectionInfo dbConnectionInfo, string groupTable, string entryTable, string code, string name, string label)
        {
            _dbConnectionInfo = dbConnectionInfo;
            _groupTable = groupTable;
            _entryTable = entryTable;
            _code = code;
            _name = name;
            _label = label;
        }

        /// <summary>
        /// There is no WHERE here, so each caller adds its own filter and order.
        /// </summary>
        private string EntryQuery => $"SELECT [GroupId], [{_code}], [{_name}] FROM {_entryTable}";

        /// <summary>
        /// Every group (groupId null) or the one group, each with its entries.
        /// </summary>
        public Task<FunctionResponse> Get<TGroup, TEntry>(ConnectingUser conUser, string groupId, Func<TGroup, string> id, Action<TGroup, List<TEntry>> attach)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A null groupId leaves out the WHERE and reads every group; the unused @groupId
                // parameter is still sent.
                string where = groupId == null ? "" : " WHERE [GroupId] = @groupId";
                var groups = (await con.QueryAsync<TGroup>($"SELECT [GroupId], [GroupName] FROM {_groupTable}{where} ORDER BY [GroupName]", new { groupId })).ToList();
                // Only a request for one group that is missing is an error. An empty table read
                // for all groups answers "ok" with an empty list.
                if (groupId != null && groups.Count == 0)
                    return new FunctionResponse { status = "error", result = _label + " not found" };
                foreach (var group in groups)
                    attach(group, (await con.QueryAsync<TEntry>(EntryQuery + $" WHERE [GroupId] = @GroupId ORDER BY [{_code}]", new { GroupId = id(group) })).ToList());
                // All groups come back as a list; one requested group comes back as a single
                // object.
                return new FunctionResponse { status = "ok", result = groupId == null ? groups : groups[0] };
            });
        }

        public Task<FunctionResponse> GetEntries<TEntry>(ConnectingUser conUser)
        {
            // The entries of all groups come back in one list, sorted by group and then by code.
            return _dbConnectionInfo.getList<TEntry>(conUser, EntryQuery + $" ORDER BY [GroupId], [{_code}]");
        }

        /// <summary>
        /// Adds the group (mode "add") or renames it, and gives it exactly the entries sent.
        /// </summary>
        public Task<FunctionResponse> Save(ConnectingUser conUser, string mode, string groupId, string groupName, IEnumerable<(string code, string name)> entries)
        {
            // A missing GroupId is answered before any connection work, through Task.FromResult.
            if (string.IsNullOrEmpty(groupId))
                return Task.FromResult(new FunctionResponse { status = "error", result = _label + " needs a GroupId" });
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The connection is opened here because BeginTransaction needs an open connection.
                con.Open();
                using (var tran = con.BeginTransaction())
                {
                    var group = new { GroupId = groupId, GroupName = groupName };
                    // Mode is compared without regard to case, so "Add" or "ADD" inserts. Any
                    // other value, null included, renames. A rename that updates no row returns an
                    // error before Commit, and disposing the transaction rolls it back.
                    if (string.Equals(mode, "add", StringComparison.OrdinalIgnoreCase))
                        await con.ExecuteAsync($"INSERT INTO {_groupTable} ([GroupId], [GroupName]) VALUES (@GroupId, @GroupName)", group, tran);
                    else if (await con.ExecuteAsync($"UPDATE {_groupTable} SET [GroupName] = @GroupName WHERE [GroupId] = @GroupId", group, tran) == 0)
                        return new FunctionResponse { status = "error", result = _label + " not found" };
                    // Old entries are deleted and the sent ones inserted, so the group ends with
                    // exactly what was sent. A group holding R and G, sent G and B, ends with G
                    // and B. Null entries leave it with none.
                    await con.ExecuteAsync($"DELETE FROM {_entryTable} WHERE [GroupId] = @GroupId", group, tran);
                    var rows = (entries ?? Enumerable.Empty<(string code, string name)>()).Select(e => new { GroupId = groupId, Code = e.code, Name = e.name }).ToList();
                    if (rows.Count > 0)
                        await con.ExecuteAsync($"INSERT INTO {_entryTable} ([GroupId], [{_code}], [{_name}]) VALUES (@GroupId, @Code, @Name)", rows, tran);
                    tran.Commit();
                }
                // result2 carries the saved GroupId back to the caller.
                return new FunctionResponse { status = "ok", result = _label + " saved", result2 = groupId };
            });
        }

        public Task<FunctionResponse> DeleteGroup(ConnectingUser conUser, string groupId)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Entries go before the group row. "Not found" depends only on the group delete,
                // which runs after any entries with that id are already gone.
                await con.ExecuteAsync($"DELETE FROM {_entryTable} WHERE [GroupId] = @groupId", new { groupId });
                if (await con.ExecuteAsync($"DELETE FROM {_groupTable} WHERE [GroupId] = @groupId", new { groupId }) == 0)
                    return new FunctionResponse { status = "error", result = _label + " not found" };
                return new FunctionResponse { status = "ok", result = _label + " deleted" };
            });
        }

        public Task<FunctionResponse> DeleteEntry(ConnectingUser conUser, string groupId, string code)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The message names the code column, for example "ColorCode RED not found in G1".
                if (await con.ExecuteAsync($"DELETE FROM {_entryTable} WHERE [GroupId] = @groupId AND [{_code}] = @code", new { groupId, code }) == 0)
                    return new FunctionResponse { status = "error", result = _code + " " + code + " not found in " + groupId };
                return new FunctionResponse { status = "ok", result = _code + " " + code + " deleted" };
            });
        }
    }
}
