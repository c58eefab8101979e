/*
 * Turns CSV text into a list of rows of field strings and drops the header line.
 * CleanReturnInCsvTexts first strips quotes and encodes the commas and line breaks inside quoted
 * fields as markers, so plain regex splits on lines and on commas work. DecodeSpecialCharsFromCSV
 * then restores those markers in each field. The coroutine and both ParseCSV overloads share the
 * same row loop, and ReadCSV feeds ParseCSV from a Resources asset.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public class CSVParser 
{
	/// <summary>
	/// Matches a comma only when an even number of double quotes follows it, that is, a comma
	/// outside any quoted span.
	/// </summary>
	public readonly static string SPLIT_RE = @",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))";
	public readonly static string LINE_SPLIT_RE = @"\r\n|\n\r|\n|\r";
	public readonly static char[] TRIM_CHARS = { '\"' };
	static object download;

	public static IEnumerator ParseCSVCoroutine(string text, Action<List<List<string>>> callback)
	{
		
		text = CleanReturnInCsvTexts(text);
		List<List<string>> list = new List<List<string>>();
		string[] lines = System.Text.RegularExpressions.Regex.Split(text, LINE_SPLIT_RE);

		if (lines.Length > 1) {
			var header = System.Text.RegularExpressions.Regex.Split(lines[0], SPLIT_RE);
			var jumpedFirst = false;
			foreach(var line in lines) {
				if(!jumpedFirst) 
				{
					jumpedFirst = true;
					continue;
				}
				var values = System.Text.RegularExpressions.Regex.Split(line, SPLIT_RE);
				List<string> rowEntries = new List<string>();
				// Columns past the header's count are dropped and short rows stay short; with a
				// 3-column header, the line a,b,c,d gives a, b, c.
				for(var i = 0; i < header.Length && i < values.Length; i++ ) {

					string value = values[i];
					// CSV post processing of value
					value = DecodeSpecialCharsFromCSV(value);

					rowEntries.Add(value);
				}
				list.Add(rowEntries);

				// Yields one frame per row, so the callback fires only after the last row has been
				// added, and it still fires with an empty list when there are no rows.
				yield return null;
			}

		}
		

		if (callback != null) { callback(list); }
		
	}
	public static List<List<string>> ParseCSV( string text ) {
		
		text = CleanReturnInCsvTexts(text);
		List<List<string>> list = new List<List<string>>();
		string[] lines = System.Text.RegularExpressions.Regex.Split (text, LINE_SPLIT_RE);

		// Empty text or a header alone gives an empty list. A trailing newline leaves an empty
		// last line, which comes back as a row holding one empty string.
		if(lines.Length <= 1) return list;

		var header = System.Text.RegularExpressions .Regex.Split(lines[0], SPLIT_RE);
		var jumpedFirst = false;
		foreach(var line in lines) {
			if(!jumpedFirst) 
			{
				jumpedFirst = true;
				continue;
			}
			var values = System.Text.RegularExpressions.Regex.Split(line, SPLIT_RE);
		    List<string> rowEntries = new List<string>();
		    for(var i = 0; i < header.Length && i < values.Length; i++ ) {

		        string value = values[i];
		        // CSV post processing of value
		        value = DecodeSpecialCharsFromCSV(value);

		     
		        
		        rowEntries.Add(value);
		    }
		    list.Add(rowEntries);

		}
		return list;
	}

	public static List<List<string>> ParseCSV( string text, Action<List<List<string>>> callback ) {
		
		text = CleanReturnInCsvTexts(text);
		List<List<string>> list = new List<List<string>>();
		string[] lines = System.Text.RegularExpressions.Regex.Split (text, LINE_SPLIT_RE);

		// Returns here without invoking the callback.
		if(lines.Length <= 1) return list;

		var header = System.Text.RegularExpressions .Regex.Split(lines[0], SPLIT_RE);
		var jumpedFirst = false;
		foreach(var line in lines) {
			if(!jumpedFirst) 
			{
				jumpedFirst = true;
				continue;
			}
			var values = System.Text.RegularExpressions.Regex.Split(line, SPLIT_RE);
		    List<string> rowEntries = new List<string>();
		    for(var i = 0; i < header.Length && i < values.Length; i++ ) {

		        string value = values[i];
		        // CSV post processing of value
		        value = DecodeSpecialCharsFromCSV(value);

		     
		        
		        rowEntries.Add(value);
		    }
		    list.Add(rowEntries);

		}
		
		if (callback != null) { callback(list); }
		return list;
	}

    public static string CleanReturnInCsvTexts(string text) {
        // Doubled quotes become an apostrophe first, so they never toggle the quoted state below.
        text = text.Replace("\"\"", "'");
        if(text.IndexOf("\"") > -1) {
            string cleanText = "";
            bool completedString = false;
            // Walks the text with an in-quotes flag and drops the quote characters themselves.
            // Inside quotes a newline becomes <br>, a comma becomes <c> and a carriage return is
            // removed, so a,"x,y then a line break then z" becomes a,x<c>y<br>z.
            for(int i = 0; i < text.Length; i++) {
                if(!completedString) {
                    if(text[i] == '"') {
                        completedString = true;
                        continue;
                    } else {
                        // keep going
                        cleanText += text[i];
                    }
                } else {
                    if(text[i] == '\"') {
                        completedString = false;
                    } else {
                        if(text[i] == '\n') {
                            cleanText += "<br>";
                        } else if (text[i] == ',' ) {
                            cleanText += "<c>";
                        } else if (text[i] != '\r') {
                            cleanText += text[i];
                        }
                    }
                }
            }

            text = cleanText;
        }
        return text;
    }

	public static List<List<string>> ReadCSV(string file) {

		// If no TextAsset exists at this Resources path, the as cast yields null and reading text
		// throws NullReferenceException.
		var text = (UnityEngine.Resources.Load(file) as UnityEngine.TextAsset).text;
		return ParseCSV(text);
	}

    public static string DecodeSpecialCharsFromCSV(string value) {
        // Also deletes every backslash, and a literal <br> or <c> already in the source text is
        // converted too.
        value = value.TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", "").Replace("<br>", "\n").Replace("<c>", ",");
        return value;
    }
}
