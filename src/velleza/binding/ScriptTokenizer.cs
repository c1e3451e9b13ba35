/*
 * Splits a script expression into number, identifier, symbol, string and color tokens in a single
 * left-to-right pass. Characters are consumed through RunRule. Any character without a rule
 * throws.
 */
using System;
using System.Collections.Generic;

namespace velleza.binding {
	public class ScriptTokenizer {
		public class Token {
			public enum TokenType {
				Number,
				Symbol,
				Ident,
				String,
				Color,
			}
			
			public string Value;
			public TokenType Type;
			
			public Boolean Test(TokenType type, string value = null) {
				// The type must match. The value is compared only when one is given.
				return (Type != type || (value != null && value != Value)) ? false : true;
			}
		}
		
		/// <summary>
		/// This list is never cleared, so each Split call appends to the tokens of earlier calls.
		/// Use a fresh tokenizer for each expression.
		/// </summary>
		private List<Token> TokenList = new List<Token>();
		
		private Boolean IsNumber(char ch) {
			return ch >= '0' && ch <= '9';
		}
		
		private Boolean IsIdentChar(char ch) {
			// Identifiers start with a letter, "_", "@", "$" or "^". Digits are allowed only after
			// the first character.
			return (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || ch == '_' || ch == '@' || ch == '$' || ch == '^';
		}
		
		private void AddToken(Token.TokenType type, string value) {
			TokenList.Add(new Token() { Value = value, Type = type });
		}
		
		/// <summary>
		/// Advances ptr while the rule holds and returns the consumed text, which may be empty. ptr
		/// then points at the first character that failed the rule.
		/// </summary>
		private string RunRule(string expression, ref int ptr, int len, Func<char, Boolean> rule) {
			int start = ptr;
			for (int i = ptr; i < len; ++i) {
				char ch = expression[i];
				if (!rule(ch)) break;
				++ptr;
			}
			return expression.Substring(start, ptr - start);
		}
		
		public List<Token> Split(string expression) {
			int p = 0;
			int len = expression.Length;
			while (p < len) {
				var sign = "";
				char ch = expression[p++];
				
				// Every control character and the space are treated as whitespace.
				if (ch <= ' ') continue;
				
				// A minus followed by a digit or a dot becomes part of the number. Example: "-.5"
				// gives the Number "-.5" through the dot branch below.
				if (ch == '-' && p < len) {
					if (IsNumber(expression[p]) || expression[p] == '.') {
						sign = "-";
						ch = expression[p++];
					}
				}
					
				if (IsNumber(ch)) {
					// The digit is put back so that RunRule reads the whole number from its first
					// digit.
					p--;
					
					bool dotfound = false;
					
					AddToken(Token.TokenType.Number, sign + RunRule(expression, ref p, len, (c) => {
						// Only one dot is accepted. Example: "1.2.3" gives the Number "1.2", then
						// the Number ".3", because the second dot is followed by a digit.
						var r = IsNumber(c) || (!dotfound && c == '.');
						if (r && c == '.')
							dotfound = true;
						return r;
					}));
				} else if (IsIdentChar(ch)) {
					p--;
					
					AddToken(Token.TokenType.Ident, RunRule(expression, ref p, len, (c) => {
						return IsIdentChar(c) || IsNumber(c);
					}));
				} else if (ch == '.') {
					// A dot followed by a digit starts a number (".5"). Otherwise it is the
					// member-access symbol.
					if (p < len && IsNumber(expression[p])) {
						AddToken(Token.TokenType.Number, sign + "." + RunRule(expression, ref p, len, IsNumber));
					} else {
						AddToken(Token.TokenType.Symbol, ".");
					}
				} else if (ch == '>' || ch == '<' || ch == '=') {
					// ">", "<" and "=" take a following "=" to form ">=", "<=" or "==".
					if (p < len && expression[p] == '=') {
						AddToken(Token.TokenType.Symbol, ch + "=");
						++p;
					} else {
						AddToken(Token.TokenType.Symbol, ch.ToString());
					}
				} else if (ch == '!') {
					if (p < len && expression[p] == '=') {
						AddToken(Token.TokenType.Symbol, "!=");
						++p;
					} else {
						AddToken(Token.TokenType.Symbol, "!");
					}
				} else if (ch == '#') {
					// The leading "#" is not kept. Example: "#ff00aa" gives the Color "ff00aa".
					AddToken(Token.TokenType.Color, RunRule(expression, ref p, len, (c) => {
						return IsNumber(c) || IsIdentChar(c);
					}));
				} else if (ch == '\'') {
					// Strings are single-quoted and have no escapes. The token value leaves out
					// the quotes.
					AddToken(Token.TokenType.String, RunRule(expression, ref p, len, (c) => {
						return c != '\'';
					}));
					// This skips the closing quote. An unterminated string runs to the end, and
					// the loop stops.
					++p;
				} else if ((ch == '|' || ch == '&') && p < len && expression[p] == ch) {
					AddToken(Token.TokenType.Symbol, ch + "" + ch);
					++p;
				} else if (ch == '?' && p < len && expression[p] == '?') {
					AddToken(Token.TokenType.Symbol, "??");
					++p;
				} else if (ch == '(' || ch == ')' || ch == '[' || ch == ']'
						|| ch == '-' || ch == '+' || ch == '*' || ch == '/'
						|| ch == ',' || ch == '|' || ch == '?' || ch == ':'
						|| ch == ';' || ch == '{' || ch == '}' || ch == '%') {
					AddToken(Token.TokenType.Symbol, ch.ToString());
				} else {
					// The position in the message is one past the offending character, because p
					// has already been advanced.
					throw new Exception(string.Format("Unknown character {0} at {1} in {2}", ch, p, expression));
				} 
			}
			
			return TokenList;
		}
	}
	
}
