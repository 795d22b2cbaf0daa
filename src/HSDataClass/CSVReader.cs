using System.Collections.Generic;
using System.Text;

/// <summary>
/// マスタ表（表計算からCSVで書き出したテキスト）を行×セルの文字列に分けます。
/// カンマ区切り、"..." で囲んだセルはカンマ・改行・"" (ダブルクォート) を含められます。
/// 改行は \r\n, \n, \r のどれでもよく、何もない行は読み飛ばします。
/// </summary>
public static class CSVReader
{
	public static List<List<string>> ParseCSV(string text)
	{
		var rows = new List<List<string>>();
		if (string.IsNullOrEmpty(text)) {
			return rows;
		}

		var row = new List<string>();
		var cell = new StringBuilder();
		bool quoted = false;
		bool lineHasContent = false;

		int i = 0;
		if (text[0] == '\uFEFF') {
			i = 1;
		}

		for (; i < text.Length; i++) {
			char c = text[i];

			if (quoted) {
				if (c == '"') {
					if (i + 1 < text.Length && text[i + 1] == '"') {
						cell.Append('"');
						i++;
					} else {
						quoted = false;
					}
				} else {
					cell.Append(c);
				}
				continue;
			}

			switch (c) {
			case '"':
				quoted = true;
				lineHasContent = true;
				break;
			case ',':
				row.Add(cell.ToString());
				cell.Length = 0;
				lineHasContent = true;
				break;
			case '\r':
			case '\n':
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') {
					i++;
				}
				if (lineHasContent) {
					row.Add(cell.ToString());
					rows.Add(row);
				}
				row = new List<string>();
				cell.Length = 0;
				lineHasContent = false;
				break;
			default:
				cell.Append(c);
				lineHasContent = true;
				break;
			}
		}

		if (lineHasContent) {
			row.Add(cell.ToString());
			rows.Add(row);
		}

		return rows;
	}
}
