// Part of the SQL Server stand-in (development and tests only): turns the T-SQL that the project
// uses and SQLite lacks into SQLite's, and keeps the stored procedures that the schema creates.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class TSql
{
	const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
	static readonly Dictionary<string, (string[] DateParameters, string Body)> procedures = new(StringComparer.OrdinalIgnoreCase);

	public static void AddFunctions(SqliteConnection db)
	{
		// convert(char(n), expr, style): style 103 gives dd/mm/yyyy, 108 hh:mi:ss; char(n) pads or cuts to n
		db.CreateFunction("conv", (long n, object value, long style) => Convert(n, value, style));
	}

	static string Convert(long n, object value, long style)
	{
		if (value == null || value is DBNull) return null;
		string text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
		if ((style == 103 || style == 108) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
			text = d.ToString(style == 103 ? "dd/MM/yyyy" : "HH:mm:ss", CultureInfo.InvariantCulture);
		return text.PadRight((int)n).Substring(0, (int)n);
	}

	/// The form that datetimes are stored in, so that they compare as text.
	public static string DateText(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

	/// Keeps CREATE PROCEDURE name @p type, ... AS body; true when sql was one.
	public static bool DefineProcedure(string sql)
	{
		Match m = Regex.Match(sql, @"^(?:\s|--[^\n]*\n)*create\s+proc(?:edure)?\s+(\w+)(.*?)\bas\b(.*)$", Options);
		if (!m.Success) return false;
		string[] dates = Regex.Matches(m.Groups[2].Value, @"(@\w+)\s+datetime\b", Options).Select(p => p.Groups[1].Value).ToArray();
		procedures[m.Groups[1].Value] = (dates, m.Groups[3].Value);
		return true;
	}

	/// The body of a stored procedure, ready to run; a datetime parameter sent as text is turned
	/// into the stored form, as SQL Server converts text to datetime.
	public static string Procedure(string name, Dictionary<string, object> parameters, out string forXml)
	{
		if (!procedures.TryGetValue(name, out var procedure))
			throw new KeyNotFoundException("Could not find stored procedure '" + name + "'.");
		foreach (string p in procedure.DateParameters)
			if (parameters.TryGetValue(p, out object value) && value is string text)
				parameters[p] = DateText(DateTime.Parse(text, CultureInfo.InvariantCulture));
		return Translate(procedure.Body, out forXml);
	}

	/// forXml is set to the element name when the statement ends in FOR XML AUTO.
	public static string Translate(string sql, out string forXml)
	{
		var literals = new List<string>();
		string s = Regex.Replace(sql, "'(?:[^']|'')*'", m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0001"; });
		s = Regex.Replace(s, @"@\w+", m => m.Value.ToLowerInvariant());
		s = Regex.Replace(s, @"\bisnull\s*\(", "ifnull(", Options);
		s = Regex.Replace(s, @"\bconvert\s*\(\s*n?(?:var)?char\s*\(\s*(\d+)\s*\)\s*,", "conv($1,", Options);
		s = Regex.Replace(s, @"(?<=(?:,|\bselect|\bdistinct)\s*)(\w+)\s*=\s*(case\b.*?\bend\b)", "$2 AS $1", Options);
		s = Regex.Replace(s, @"\b0x([0-9a-f]+)", "X'$1'", Options);
		s = Regex.Replace(s, @"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
		s = Regex.Replace(s, "(?<=\u0001\\d+\u0001\\s*)\\+|\\+(?=\\s*\u0001\\d+\u0001)", "||");
		forXml = null;
		Match xml = Regex.Match(s, @"\s+for\s+xml\s+auto\b", Options);
		if (xml.Success)
		{
			s = s.Remove(xml.Index, xml.Length);
			Match from = Regex.Match(s, @"\bfrom\s+(\w+)(?:\s+(?:as\s+)?(?!where\b|order\b|group\b)(\w+))?", Options);
			forXml = from.Groups[from.Groups[2].Success ? 2 : 1].Value;
		}
		if (s.Contains("*=")) s = OuterJoin(s);
		return Regex.Replace(s, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value)]);
	}

	/// a.x *= b.y as SQL Server 2000 ran it: a LEFT JOIN b, with the conditions that name only b in ON.
	static string OuterJoin(string s)
	{
		int from = TopLevel(s, "from")[0], where = TopLevel(s, "where")[0];
		List<int> order = TopLevel(s, "order by");
		int end = order.Count > 0 ? order[0] : s.Length;
		List<string> tables = Split(s[(from + 4)..where], ","), conditions = Split(s[(where + 5)..end], "and");
		var on = new List<string>();
		var kept = new List<string>();
		string inner = null;
		foreach (string c in conditions)
		{
			Match m = Regex.Match(c, @"^\s*(\w+\.\w+)\s*\*=\s*((\w+)\.\w+)\s*$");
			if (m.Success) { inner = m.Groups[3].Value; on.Insert(0, m.Groups[1].Value + " = " + m.Groups[2].Value); }
		}
		foreach (string c in conditions.Where(c => !c.Contains("*=")))
		{
			var aliases = Regex.Matches(c, @"\b([a-z_]\w*)\.", RegexOptions.IgnoreCase).Select(m => m.Groups[1].Value.ToLowerInvariant()).Distinct().ToList();
			(aliases.Count == 1 && aliases[0] == inner.ToLowerInvariant() ? on : kept).Add(c);
		}
		string innerTable = tables.First(t => Regex.IsMatch(t, @"\b" + inner + @"\s*$", RegexOptions.IgnoreCase));
		tables.Remove(innerTable);
		return s[..from] + "FROM " + string.Join(",", tables) + " LEFT JOIN " + innerTable + " ON " + string.Join(" AND ", on)
			+ " WHERE " + (kept.Count > 0 ? string.Join(" AND ", kept) : "1=1") + " " + s[end..];
	}

	/// Where word stands outside parentheses.
	static List<int> TopLevel(string s, string word)
	{
		var found = new List<int>();
		bool isWord = char.IsLetter(word[0]);
		for (int i = 0, depth = 0; i < s.Length; i++)
		{
			if (s[i] == '(') depth++;
			else if (s[i] == ')') depth--;
			else if (depth == 0 && string.Compare(s, i, word, 0, word.Length, true) == 0 && (!isWord
				|| (i == 0 || !char.IsLetterOrDigit(s[i - 1])) && (i + word.Length == s.Length || !char.IsLetterOrDigit(s[i + word.Length]))))
				found.Add(i);
		}
		return found;
	}

	static List<string> Split(string s, string word)
	{
		var parts = new List<string>();
		int start = 0;
		foreach (int i in TopLevel(s, word)) { parts.Add(s[start..i]); start = i + word.Length; }
		parts.Add(s[start..]);
		return parts;
	}
}
