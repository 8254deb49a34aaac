/*
 * ApiEntity shape for one log record: an optional Id, UserId and DateTime, plus the strings
 * Action, PathAndQuery, Type and Message, and the strings ObjectOld and ObjectNew; there is no
 * logic beyond the empty constructor.
 */
using System;
using NDTool = QUADARIO.Base.Rest.v1;

namespace QUADARIO.Security.Rest.v1
{
    public class ApiLog : NDTool.ApiEntity
    {
        public ApiLog() { }

        #region Getter/Setter
        public Nullable<int> Id { get; set; }
        public Nullable<int> UserId { get; set; }
        public string Action { get; set; }
        public string PathAndQuery { get; set; }
        public string Type { get; set; }
        public Nullable<DateTime> DateTime { get; set; }
        public string Message { get; set; }
        public string ObjectOld { get; set; }
        public string ObjectNew { get; set; }
        #endregion Getter/Setter
    }
}
