/*
 * Splits a text file into tokens one line at a time so they can be read in order. The constructor
 * opens the file and reads ahead to the first line that yields tokens. Get hands out the buffered
 * tokens and, after the last one, reads more lines until one yields tokens or the stream ends.
 * Quoted text becomes one token without its quotes, each comma is a token of its own, and a pair
 * of slashes closes a token and turns the rest of the line into one more token.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
#endregion

namespace Core.Dat
{
	public class Tokenizer
	{
		#region Private members
		StreamReader _fstream;
		int _pointer;
		string _currentLine;
		int _linesProcessed;
		List<string> _currentTokens;
		/// <summary>
		/// The culture is fixed so GetAsFloat always expects a period as the decimal separator,
		/// whatever the machine's settings.
		/// </summary>
		CultureInfo _cultureInfo = new CultureInfo("en-US");
		#endregion


		#region Constructors
		public Tokenizer(string file, bool bCppComments)
		{
			_fstream = File.OpenText(file);

			_currentTokens = new List<string>(16);

			_linesProcessed = 0;

			do
			{
				ProcessNextLine();
			} while (!AtEnd && _currentTokens.Count == 0);
		}
		#endregion


		#region Public methods
		public void Close()
		{
			_fstream.Close();
			_currentTokens.Clear();
		}
		#endregion


		#region Private methods
		private void ProcessNextLine()
		{
			_pointer = 0;
			_currentTokens.Clear();

			// At the end of the stream ReadLine gives null, which is treated as an empty line that
			// yields no tokens.
			_currentLine = _fstream.ReadLine();
			if (_currentLine == null)
				_currentLine = String.Empty;
			// The appended line break ensures every line ends in whitespace, which flushes the
			// last token and ends a comment's text.
			if (_currentLine.Length > 0)
				_currentLine = _currentLine + "\r\n";

			int pos = 0;
			int parseCommentLine = 0;
			bool addNewToken = false;
			string token = String.Empty;

			bool inString = false;
			bool escapeChar = false;
			int lineIndex = 1;
			int newLineCount = 0;
			while (pos < _currentLine.Length)
			{
				bool advance = true;
				char ch = _currentLine[pos];
				bool hasNextChar = pos < (_currentLine.Length - 1);
				char nextCh = '\0';

				if (hasNextChar)
					nextCh = _currentLine[pos + 1];

				if (ch == '\r')
					newLineCount ++;
				if(ch == '\n' && newLineCount > 0)
				{
					newLineCount = 0;
					lineIndex ++;
				}

				if (inString)		// Processing string.
				{
					// A backslash before a quote is dropped and the quote is kept as text, so
					// "a\"b" gives the token a"b.
					if (ch == '\\' && hasNextChar && nextCh == '\"')
						escapeChar = true;
					else
					{
						if (ch == '\"' && !escapeChar)		// End of string.
						{
							inString = false;

							// Empty quotes would otherwise add nothing, so they yield the
							// two-character token "".
							if(token.Length == 0)
								token = "\"\"";

							addNewToken = (token.Length > 0);
						}
						else
							token = token + ch;

						escapeChar = false;
					}
				}
				else if (parseCommentLine == 2)
				{
					if (ch == '\r' || ch == '\n')
					{
						addNewToken = true;
						parseCommentLine = 0;
					}
					else
						token += ch;
				}
				else if (ch == '\"')
				{
					inString = true;
					addNewToken = (token.Length > 0);
				}
				else if (ch == ',')
				{
					// When text is pending, the comma is not consumed: that text is flushed first
					// and the comma is read again, so a,b gives a , b.
					if (token.Length == 0)
						token = ",";
					else
						advance = false;

					addNewToken = true;
				}
				else if (ch == '/' && (nextCh == '/' || parseCommentLine == 1))
				{
					parseCommentLine ++;

					token = token + ch;

					if (parseCommentLine == 2)
						addNewToken = true;
				}
				else if (ch == ' ' || ch == '\r' || ch == '\n' || ch == '\t')
				{
					addNewToken = (token.Length > 0);
				}
				else
					token = token + ch;

				if (addNewToken)
				{
					_currentTokens.Add(token);
					token = String.Empty;
					addNewToken = false;
				}

				if(advance)
					pos ++;

			}

			_linesProcessed ++;
		}
		#endregion


		#region Properties
		public string Get()
		{
			if (!AtEnd)
			{
				if (_pointer < _currentTokens.Count)
				{
					string ret = _currentTokens[_pointer ++];

					// Reading ahead as soon as the last token is taken keeps AtEnd accurate before
					// the next call.
					if (_pointer == _currentTokens.Count)
					{
						do
						{
							ProcessNextLine();
						} while (!AtEnd && _currentTokens.Count == 0);
					}

					return ret;
				}
			}

			return string.Empty;
		}

		public int GetAsInt()
		{
			return int.Parse(Get());
		}

		public float GetAsFloat()
		{
			return float.Parse(Get(), _cultureInfo);
		}

		public string Current
		{
			get
			{
				// Valid only while AtEnd is false; at the end _pointer equals the token count and
				// the list indexer throws.
				return _currentTokens[_pointer];
			}
		}

		public bool Advance()
		{
			Get();

			return AtEnd;
		}

		public bool AtEnd
		{
			get
			{
				// Both conditions are needed because the stream can be exhausted while tokens of
				// the last line remain.
				return _fstream.EndOfStream && (_pointer == _currentTokens.Count);
			}
		}

		#endregion

	}
}
