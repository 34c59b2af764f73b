/*
 * Builds the user's menu tree from the forms their role holds a right on, plus each ancestor of
 * those forms, so a granted child always comes with the path down to it. The FormNode objects are
 * made fresh on each call, so attaching children changes no shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using ImsPosLibraryCore.Models;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The tree of forms (MENUHEIRARCHY) that roles hold rights on.
    /// </summary>
    public class RoleDataAccess
    {
        public class FormNode
        {
            public string menuCode { get; set; }
            public string title { get; set; }
            public string parent { get; set; }
            public string port { get; set; }
            public List<FormNode> children { get; set; } = new List<FormNode>();
        }

        private readonly DbConnectionInfo _dbConnectionInfo;

        public RoleDataAccess(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// The forms that the user's role has a right on, under their parents.
        /// </summary>
        public Task<FunctionResponse> getFormHeirarchy(ConnectingUser user)
        {
            return _dbConnectionInfo.Run(user, async con =>
            {
                var forms = (await con.QueryAsync<FormNode>("SELECT MENUCODE menuCode, TITLE title, PARENT parent, PORT port FROM MENUHEIRARCHY ORDER BY MENUCODE")).ToList();
                var granted = (await con.QueryAsync<string>("SELECT R.MENUCODE FROM USERRIGHTS R INNER JOIN USERPROFILES U ON R.ROLE = U.ROLE WHERE U.USERNAME = @user", new { user.user })).ToHashSet(StringComparer.OrdinalIgnoreCase);
                // Menu codes must be distinct ignoring case, or ToDictionary throws.
                var byCode = forms.ToDictionary(f => f.menuCode, StringComparer.OrdinalIgnoreCase);
                var shown = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Walks up from each granted form and stops at an unknown code, at a null parent,
                // or at a form already in shown, which also ends any loop in the parents. For
                // example, a grant on C (parent B, whose parent is A) adds C, B and A; a later
                // grant on D under B adds D and stops at B.
                foreach (var code in granted)
                    for (var form = byCode.GetValueOrDefault(code); form != null && shown.Add(form.menuCode); form = form.parent == null ? null : byCode.GetValueOrDefault(form.parent)) { }
                var kept = forms.Where(f => shown.Contains(f.menuCode)).ToList();
                // Children are attached while walking kept, which is in MENUCODE order, so every
                // children list keeps that order.
                foreach (var form in kept.Where(f => f.parent != null && shown.Contains(f.parent)))
                    byCode[form.parent].children.Add(form);
                // The roots are forms with no parent, or whose parent code has no MENUHEIRARCHY
                // row.
                return new FunctionResponse { status = "ok", result = kept.Where(f => f.parent == null || !shown.Contains(f.parent)).ToList() };
            });
        }
    }
}
