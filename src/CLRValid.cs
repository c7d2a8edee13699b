using System;
using Microsoft.SqlServer;
using Microsoft.SqlServer.Server;
using System.Text.RegularExpressions;
//CLR验证
/*
CREATE ASSEMBLY CLRValid
FROM 'CLRValid.dll'
WITH PERMISSION_SET = SAFE;
GO

CREATE FUNCTION	dbo.IsValidPhone(@phone NVARCHAR(50))
RETURNS BIT
WITH EXECUTE AS CALLER
AS
	EXTERNAL NAME CLRValid.CLRValid.IsValidPhone
GO

CREATE FUNCTION	dbo.IsValidMoblie(@mobile NVARCHAR(50))
RETURNS BIT
WITH EXECUTE AS CALLER
AS
	EXTERNAL NAME CLRValid.CLRValid.IsValidMobile

GO

CREATE FUNCTION	dbo.IsValidPostalCode(@code nvarchar(6))
RETURNS BIT
WITH EXECUTE AS CALLER
AS
	EXTERNAL NAME CLRValid.CLRValid.IsValidPostalCode
GO

CREATE FUNCTION	dbo.IsCnString(@str nvarchar(max))
RETURNS BIT
WITH EXECUTE AS CALLER
AS
	EXTERNAL NAME CLRValid.CLRValid.IsCnString

GO

CREATE FUNCTION	dbo.RegExCompiledMatch(@pattern nvarchar(max), @matchString nvarchar)
RETURNS BIT
WITH EXECUTE AS CALLER 
AS external name CLRValid.CLRValid.RegExCompiledMatch
GO
 */

public class CLRValid
{

    /// <summary>
    /// These flags tell SQL Server that the result depends only on the arguments. Every method here
    /// reads nothing but its parameters, and a SQL NULL argument returns false instead of reaching
    /// Regex.IsMatch, which throws on null input.
    /// </summary>
    [SqlFunction(IsDeterministic = true, IsPrecise = true)]
    public static bool RegExCompiledMatch(String pattern, String matchString)
    {
        // The pattern comes from the caller, so an invalid pattern throws ArgumentException in the
        // query.
        return matchString != null && Regex.IsMatch(matchString, pattern, RegexOptions.Compiled);
    }

    /// <summary>
    /// 验证电话号码
    /// </summary>
    /// <param name="phone"></param>
    /// <returns></returns>
    [SqlFunction(IsDeterministic = true, IsPrecise = true)]
    public static bool IsValidPhone(string phone)
    {
        // Accepts 7–8 digits alone, a 3–4 digit area code in ASCII or full-width parentheses, or
        // an area code with an optional hyphen. An optional extension of 1–9 digits after "-" or
        // "转" may follow. For example, "010-12345678-123" matches.
        string pattern = "^(\\d{7,8}|(\\(|\\（)\\d{3,4}(\\)|\\）)\\d{7,8}|\\d{3,4}(-?)\\d{7,8})(((-|转)\\d{1,9})?)$";
        return phone != null && Regex.IsMatch(phone, pattern, RegexOptions.Compiled);
    }

    [SqlFunction(IsDeterministic = true, IsPrecise = true)]
    public static bool IsValidMobile(string mobile)
    {
        // Eleven digits, starting with 1 and then a digit from 3 to 9. For example, "13812345678"
        // matches.
        string pattern = "^1[3-9]\\d{9}$";
        return mobile != null && Regex.IsMatch(mobile, pattern, RegexOptions.Compiled);
    }

    [SqlFunction(IsDeterministic = true, IsPrecise = true)]
    public static bool IsValidPostalCode(string code)
    {
        // Exactly six digits, nothing else.
        string pattern = "^\\d{6}$";
        return code != null && Regex.IsMatch(code, pattern, RegexOptions.Compiled);
    }

    [SqlFunction(IsDeterministic = true, IsPrecise = true)]
    public static bool IsCnString(string str)
    {
        // Not anchored: one character in U+4E00–U+9FFF anywhere in the string is enough.
        string pattern = "[\\u4e00-\\u9fff]";
        return str != null && Regex.IsMatch(str, pattern, RegexOptions.Compiled);
    }
}
