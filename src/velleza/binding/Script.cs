/*
 * Compiles expression text into cached expression trees and evaluates them, wrapping any failure
 * with the source text. compile trims the text, returns the cached Script for text it has seen
 * before, or runs a fresh ScriptParser and keeps its tree, its collected variable names and the
 * trimmed source. eval pushes the optional key and sender onto shared static stacks for one
 * evaluation and pops them in finally, so nested evaluations see the innermost values on top. The
 * class also holds a static registry of named formatters and a static argument list that LoadExpr
 * fills while it loads an asset.
 */
using velleza.util;
using System;
using System.Collections.Generic;

namespace velleza.binding {
    public class Script {

        private ScriptExpr expr;

        public List<String> bindings = null;

        /// <summary>
        /// Keyed by trimmed source text, so texts that differ only in surrounding whitespace share
        /// one Script and one parse.
        /// </summary>
        private static Map<String, Script> CACHE = new Map<string, Script>();
        private static Map<string, Func<object, object>> FORMATTERS = new Map<string, Func<object, object>>();

        /// <summary>
        /// Both stacks are shared by every Script; eval pushes on entry and pops in finally, so the
        /// last element belongs to the innermost evaluation still running.
        /// </summary>
        public static List<string> KeyStack = new List<string>();
        public static List<Sprite2D> SenderStack = new List<Sprite2D>();

        private string code;

        /// <summary>
        /// Set by LoadExpr only while it loads an asset, then reset to null; Arg and ArgCount read
        /// it.
        /// </summary>
        internal static List<object> Arguments = null;

        private Script(ScriptExpr expr){
            this.expr = expr;
        }

        public static Func<object, object> getFormatter(string name) {
            return FORMATTERS[name];
        }

        public object eval(object ctx, String key, Sprite2D sender){
            try{
                if(key != null) {
                    KeyStack.Add(key);
                }

                if(sender != null) {
                    SenderStack.Add(sender);
                }
            
                // A Script whose tree is null evaluates to null.
                return expr != null? expr.eval(ctx): null;
            }catch(Exception err) {
                // Adds the source text to the message so a failure can be traced to its
                // expression; the original exception stays as the inner one.
                throw(new Exception("Script Error: "+err.Message + " ["+code+"]", err));
            }finally {
                // Pops only what was pushed above, so both stacks stay balanced even when
                // evaluation throws.
                if(key != null) {
                    KeyStack.RemoveAt(KeyStack.Count - 1);
                }

                if(sender != null) {
                    SenderStack.RemoveAt(SenderStack.Count - 1);
                }
            }
        }

        /// <summary>
        /// True only when the whole expression is one plain name such as "score", not "score + 1"
        /// or "a.b".
        /// </summary>
        public bool isSimpleVariable(){
            return expr != null && expr is VariableExpr;
        }

       /// <summary>
       /// Null, empty or whitespace-only text yields null. Example: "  a + 1 " and "a + 1" reach
       /// the same cache entry after trimming.
       /// </summary>
       public static Script compile(String expression){
            if(expression != null) {
                expression = expression.Trim();
            }
            if(string.IsNullOrEmpty(expression)) {
                return null;
            }
            // A null lookup counts as not yet compiled; a parser exception propagates and nothing
            // is cached for that text.
            Script script = CACHE[expression];
            if(script == null) {
                ScriptParser parser = new ScriptParser();
                script = new Script(parser.Parse(expression));
                script.bindings = parser.Bindings;
                script.code = expression;
                CACHE[expression] = script;
            }
            return script;
        }

        public static void registerStandartFormatters() {
            FORMATTERS["number"] = delegate(object value) {
                return velleza.util.Format.numberFormat(value.ToDouble());
            };
            FORMATTERS["money"] = delegate(object value) {
                return velleza.util.Format.moneyFormat(value.ToDouble());
            };
            FORMATTERS["moneytry"] = delegate(object value) {
                return velleza.util.Format.moneyFormatTry(value.ToDouble());
            };
            FORMATTERS["roundNumber"] = delegate(object value) {
                return velleza.util.Format.numberFormatRound(value.ToDouble());
            };
            FORMATTERS["roundMoney"] = delegate(object value) {
                return velleza.util.Format.moneyFormatRound(value.ToDouble());
            };
            FORMATTERS["percent"] = delegate(object value) {
                return velleza.util.Format.Percent(value.ToDouble());
            };
            FORMATTERS["clock"] = delegate(object value) {
                return velleza.util.Format.ToTime(value.ToInt());
            };
            FORMATTERS["clockWithDays"] = delegate(object value) {
                return velleza.util.Format.ToTimeWithDays(value.ToInt());
            };
            FORMATTERS["clockWithDaysShort"] = delegate (object value) {
                return velleza.util.Format.ToTimeWithDaysShort(value.ToInt());
            };
            FORMATTERS["minutesago"] = delegate(object value) {
                return velleza.util.Format.MinutesToAgo(value.ToInt());
            };
            // The only standard formatter that checks for null, returning an empty string, and it
            // passes the value as text rather than a number.
            FORMATTERS["minutesagodate"] = delegate (object value) {
                return value != null? velleza.util.Format.MinutesToAgoByDate(value.ToString()):"";
            };
            FORMATTERS["timeshort"] = delegate (object value) {
                return velleza.util.Format.TimeShort(value.ToInt());
            };
        }

        public static void registerFormatter(String name, Func<object, object> method) {
            FORMATTERS[name] = method;
        }

        /// <summary>
        /// An unregistered name leaves the value unchanged instead of failing.
        /// </summary>
        public static object format(object value, String name){
            Func<object, object> formatter = FORMATTERS[name];
            if(formatter == null) {
                return value;
            }
            return formatter(value);
        }

        /// <summary>
        /// A negative or too large index, or an unset list, yields null rather than throwing.
        /// </summary>
        public static object Arg(int index) {
            if(Arguments == null || index < 0 || index >= Arguments.Count) {
                return null;
            }
            return Arguments[index];
        }

        public static int ArgCount() {
            return Arguments == null? 0: Arguments.Count;
        }

    }
    
}
