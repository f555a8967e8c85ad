/*
 * Login mapping choices for a SQL Server linked server, with Undefined as the zero default.
 */
using System;

namespace Pelrovan.Common.Data.SqlClient
{
    [Flags]
    public enum LinkedServerLoginSecurityContext 
    {
        Undefined,
        Everybody,
        MapCurrentUser
    }
}
