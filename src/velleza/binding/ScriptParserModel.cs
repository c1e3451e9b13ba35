/*
 * Defines the expression-tree nodes built by ScriptParser; each node's eval walks its children
 * recursively against a context object and returns an untyped result. Values are coerced where
 * needed with ToBool, ToFloat and ToInt. The bindingValue flag travels down every call: when true,
 * a variable holding a Binding yields the Binding's Value, and AssignExpr evaluates its target
 * with false to reach the Binding itself and write to it. Nodes built by ArgsExpr keep their
 * arguments in ExprWithArgs; SwitchExpr evaluates only the chosen result and LaterExpr defers its
 * second argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using velleza;
using velleza.util;

namespace velleza.binding {
    public class ScriptExpr {
        /// <summary>
        /// The base implementation yields null.
        /// </summary>
        public virtual object eval(object ctx, Boolean bindingValue = true) {return null;}
    }

    class ConstantExpr : ScriptExpr {
        public object value;
        public ConstantExpr(object value) {
            this.value = value;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            // returns a constant value, literal, null, etc
            return value;
        }
    }

    class VariableExpr : ScriptExpr {

        public string name;

        public VariableExpr(String name) {
            this.name = name;
        }

        /// <summary>
        /// Looks the name up in ctx and, while nothing is found and ctx is a Sprite2D, moves to the
        /// context Binding.FindContext returns for its parent, so an inner context shadows outer
        /// ones. A null value counts as not found, so the search keeps going outward and the result
        /// is null only when no context along the way has a non-null value.
        /// </summary>
        public override object eval(object ctx, bool bindingValue = true) {
            // it is a varibale expression, lets get the value from the context
            object result = null;
            while(ctx != null) {
                result = ctx.Get<object>(name);
                if(result != null) {
                    break;
                }
                if(ctx is Sprite2D) {
                    ctx = Binding.FindContext((ctx as Sprite2D).Parent);
                }else {
                    ctx = null;    
                }
            }
            // With bindingValue false the Binding object itself is returned so AssignExpr can
            // write through it.
            if(result != null & bindingValue){               
                if(result is Binding) {
                    return (result as Binding).Value;
                }
            }
            return result;
        }
    }

    class NotExpr : ScriptExpr {

        private ScriptExpr condition;

        public NotExpr(ScriptExpr condition) {
            this.condition = condition;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            return !condition.eval(ctx, bindingValue).ToBool();
        }
    }

    class NegExpr : ScriptExpr {

        private ScriptExpr expr;

        public NegExpr(ScriptExpr expr) {
            this.expr = expr;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            // Always yields a float: "-3" evaluates to -3f, not the int -3.
            return -expr.eval(ctx, bindingValue).ToFloat();
        }
    }
    
    class AndExpr : ScriptExpr {

        private ScriptExpr left;
        private ScriptExpr right;

        public AndExpr(ScriptExpr left, ScriptExpr right) {
            this.left = left;
            this.right = right;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            // Short-circuits: right is not evaluated when left is false, and the result is a bool
            // rather than either operand.
            return left.eval(ctx, bindingValue).ToBool() && right.eval(ctx, bindingValue).ToBool();
        }
    }

    class OrExpr : ScriptExpr {

        private ScriptExpr left;
        private ScriptExpr right;

        public OrExpr(ScriptExpr left, ScriptExpr right) {
            this.left = left;
            this.right = right;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            // right is evaluated only when left is false.
            return left.eval(ctx, bindingValue).ToBool() || right.eval(ctx, bindingValue).ToBool();
        }
    }
    
    class GtExpr : ScriptExpr {

        private ScriptExpr left;
        private ScriptExpr right;

        public GtExpr(ScriptExpr left, ScriptExpr right) {
            this.left = left;
            this.right = right;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            int Result;
            // Both sides go through ToFloat first, so ints and floats compare by value: 2 > 1.5 is
            // true.
            if(left.eval(ctx, bindingValue).ToFloat() > right.eval(ctx, bindingValue).ToFloat()){
                Result = 1;
            }else{
                Result = 0;

            }
            return Result != 0;
        }
    }

    class GeExpr : ScriptExpr {
        private ScriptExpr left;
        private ScriptExpr right;

        public GeExpr(ScriptExpr left, ScriptExpr right) {
            this.left = left;
            this.right = right;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            int Result;
            // Same float conversion as GtExpr, so 2 >= 2.0 is true.
            if(left.eval(ctx, bindingValue).ToFloat() >= right.eval(ctx, bindingValue).ToFloat()){
                Result = 1;
            }else{
                Result = 0;

            }
            return Result != 0;
        }
    }

    class LtExpr : ScriptExpr {

        private ScriptExpr left;
        private ScriptExpr right;

        public LtExpr(ScriptExpr left, ScriptExpr right) {
            this.left = left;
            this.right = right;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            int Result;
            if(left.eval(ctx, bindingValue).ToFloat() < right.eval(ctx, bindingValue).ToFloat()){
                Result = 1;
            }else{
                Result = 0;

            }
            return Result != 0;
        }
    }

    class LeExpr : ScriptExpr {

        private ScriptExpr left;
        private ScriptExpr right;

        public LeExpr(ScriptExpr left, ScriptExpr right) {
            this.left = left;
            this.right = right;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            int Result;
            if(left.eval(ctx, bindingValue).ToFloat() <= right.eval(ctx, bindingValue).ToFloat()){
                Result = 1;
            }else{
                Result = 0;

            }
            return Result != 0; 
        }
    }

    class EqExpr : ScriptExpr {

        private ScriptExpr left;
        private ScriptExpr right;

        public EqExpr(ScriptExpr left, ScriptExpr right) {
            this.left = left;
            this.right = right;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            object lv = left.eval(ctx, bindingValue);
            object rv = right.eval(ctx, bindingValue);
            // The numeric comparison applies if either side is numeric, so 1 == 1.0 is true once
            // both become 1f, where object.Equals would compare an int with a float and fail.
            // Otherwise object.Equals decides, under which null equals null.
            if(lv.IsNumeric() || rv.IsNumeric()) {
                return lv.ToFloat() == rv.ToFloat();
            }else {
                return object.Equals(lv, rv);
            }
        }
    }

    class NeqExpr : ScriptExpr {

        private ScriptExpr left;
        private ScriptExpr right;

        public NeqExpr(ScriptExpr left, ScriptExpr right) {
            this.left = left;
            this.right = right;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            object lv = left.eval(ctx, bindingValue);
            object rv = right.eval(ctx, bindingValue);
            if(lv.IsNumeric() || rv.IsNumeric()) {
                // Same rule as EqExpr, negated.
                return lv.ToFloat() != rv.ToFloat();
            }else {
                return !object.Equals(lv, rv);
            }
        }
    }

    class AssignExpr : ScriptExpr {

        private ScriptExpr left;
        private ScriptExpr right;

        public AssignExpr(ScriptExpr left, ScriptExpr right) {
            this.left = left;
            this.right = right;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            // The value is always read unwrapped, so assigning a bound variable copies its current
            // value rather than the Binding.
            object rv = right.eval(ctx, true);
            // Indexed and property targets store through their own Set with the same ctx.
            if(left is ArrayExpr) {
                (left as ArrayExpr).Set(ctx, rv);
            }else if(left is PropertyExpr){
                (left as PropertyExpr).Set(ctx, rv);
            }else {
                 // Other targets are evaluated with bindingValue false; only a Binding result
                 // receives the value, anything else is left untouched, and rv is still returned
                 // so chained assignments work.
                 object lv = left.eval(ctx, false);
                if(lv != null && lv is Binding){
                    (lv as Binding).Value = rv;
                } 
            }           
            return rv;
        }
    }
    class BlockExpr : ScriptExpr {

        public List<ScriptExpr> expressions = new List<ScriptExpr>();

        /// <summary>
        /// Runs each expression in order against the same ctx and returns the last result; an empty
        /// block yields null.
        /// </summary>
        public override object eval(object ctx, bool bindingValue = true) {
            object last = null;
            for(int i = 0; i < expressions.Count; i++) {
                last = expressions[i].eval(ctx, bindingValue);
            }
            return last;
        }
    }
    class TernaryExpr : ScriptExpr {

        private ScriptExpr condition;
        private ScriptExpr success;
        private ScriptExpr fail;

        public TernaryExpr(ScriptExpr condition, ScriptExpr success, ScriptExpr fail) {
            this.condition = condition;
            this.success = success;
            this.fail = fail;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            // Only the chosen branch is evaluated.
            if(condition.eval(ctx, bindingValue).ToBool()) {
                return success.eval(ctx, bindingValue);
            }else {
                return fail.eval(ctx, bindingValue);
            }
        }
    }

    class IfExpr : ScriptExpr {

        private ScriptExpr condition;
        private ScriptExpr action;

        public IfExpr(ScriptExpr condition, ScriptExpr action) {
            this.condition = condition;
            this.action = action;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            // The "a ?? b" form: action runs only when condition is truthy, and a falsy condition
            // gives null, not the condition's value.
            if(condition.eval(ctx, bindingValue).ToBool()) {
                return action.eval(ctx, bindingValue);
            }else {
                return null;
            }
        }
    }

    class FormatExpr : ScriptExpr {

        private ScriptExpr expr;

        private ScriptExpr formatter;

        public FormatExpr(ScriptExpr expr, ScriptExpr formatter) {
            this.expr = expr;
            this.formatter = formatter;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            object value = expr.eval(ctx, bindingValue);
            // The right side is evaluated like any expression and its string form is the formatter
            // name, so a string literal names the formatter directly; Script.format returns the
            // value unchanged for an unregistered name.
            return Script.format(value, this.formatter.eval(ctx, bindingValue).ToString());
        }
    }

    class ExprWithArgs : ScriptExpr {
        /// <summary>
        /// Filled by ScriptParser.ArgsExpr, which gives an empty list for "()".
        /// </summary>
        public List<ScriptExpr> args;
    }

    class CallExpr : ExprWithArgs {

        /// <summary>
        /// args[0] may be a type name string resolved with Type.GetType, or an object whose runtime
        /// type is searched; args[1] gives the method name. A missing type or method yields null
        /// instead of throwing.
        /// </summary>
        public override object eval(object ctx, bool bindingValue = true) {
            object type = args[0].eval(ctx, bindingValue);
            if(type == null) {
                return null;
            }
            if(type is string) {
                type = System.Type.GetType(type as string);
            }
            if(type == null) {
                return null;
            }
            // When args[0] was an object rather than a Type, its own type is searched and that
            // object becomes the target of an instance method.
            Type typeObj = type as Type;
            if(typeObj == null) {
                typeObj = type.GetType();
            }

            MethodInfo method = typeObj.GetMethod(args[1].eval(ctx, bindingValue).ToString());
            if(method == null) {
                return null;
            }
            ParameterInfo[] pi = method.GetParameters();
            object[] argvs = new object[pi.Length];
            // Parameters are filled from args[2] onward and converted with Reflect.ToType; missing
            // arguments stay null and extras beyond the parameter count are ignored. Example:
            // call(obj, 'M', 5) on a method M(a, b) passes 5 converted to a's type and null for b.
            for(int i = 0; i < argvs.Length; i++) {
                if(i + 2 < args.Count && args[i + 2] != null) {
                    object argv = args[i + 2].eval(ctx, bindingValue);
                    if(argv != null) {
                        argv = Reflect.ToType(pi[i].ParameterType, argv);
                    }
                    argvs[i] = argv;
                }
            }
            return method.Invoke(method.IsStatic ? null : type, argvs);
        }

    }
    class LocaleExpr : ExprWithArgs {

        public override object eval(object ctx, bool bindingValue = true) {
            // With no arguments a fixed marker string is returned instead of a lookup.
            if(args.Count == 0) {
                return "locale-missing-args";
            }
            string key = args[0].eval(ctx, bindingValue).ToString();
            // Every argument after the key is evaluated now and passed to Locale.get in order.
            object[] rest = new object[args.Count - 1];
            for(int i = 1; i < args.Count; i++) {
                rest[i - 1] = args[i].eval(ctx, bindingValue);
            }
            return Locale.get(key, rest);
        }
    }

    class LaterExpr : ExprWithArgs {

        public override object eval(object ctx, bool bindingValue = true) {

            // Exactly two arguments are required; any other count schedules nothing and returns
            // null.
            if(args.Count != 2) {
                return null;
            }

            // The delay is evaluated now and truncated to int, so 1.9 becomes 1; the second
            // argument is kept unevaluated and runs later against the same ctx and bindingValue,
            // so it sees values as they are at that time.
            float delay = args[0].eval(ctx, bindingValue).ToFloat();
            ScriptExpr expr = args[1];
            Timer.delay(delegate () {
                expr.eval(ctx, bindingValue);
            }, (int)delay);

            return null;
            
        }
    }

    class LoadExpr : ExprWithArgs {

        public override object eval(object ctx, bool bindingValue = true) {
            if(args.Count < 2) {
                return false;
            }
            string url = args[0].eval(ctx, bindingValue).ToString();
            Sprite2D obj = args[1].eval(ctx, bindingValue) as Sprite2D;
            List<object> arguments = new List<object>();
            Sprite2D loadedObj;
            for(var i = 2; i < args.Count; i++) {
                arguments.Add(args[i].eval(ctx, bindingValue));
            }
            // Extra arguments are published through Script.Arguments only while the asset loads,
            // so code run during loading can read them with Script.Arg, and are cleared right
            // after.
            Script.Arguments = arguments;
            loadedObj = XmlLoader.loadFromAsset(url, null);
            // obj is args[1] cast to Sprite2D; nothing is added when the load yields null, and
            // true is returned either way.
            if(loadedObj != null) {
                obj.AddChild(loadedObj);
            }
            Script.Arguments = null;
            return true;
        }
    }

    class SwitchExpr : ExprWithArgs {

        /// <summary>
        /// Arguments are the value, then pairs of match and result, with an optional final default:
        /// switch(v, 1, 'a', 2, 'b', 'c'). Matching uses the same numeric-or-Equals rule as EqExpr,
        /// and only the matched result or the default is evaluated.
        /// </summary>
        public override object eval(object ctx, bool bindingValue = true) {
            if(args.Count < 2) {
                return null;
            }
            object value = args[0].eval(ctx, bindingValue);
            bool isValueNum = value.IsNumeric();
            float valuef = value.ToFloat();
            int i = 1;
            // The i++ inside the body steps to the pair's result and the loop's i++ to the next
            // match. With six arguments: i=1 tests args[1] with result args[2], i=3 tests args[3]
            // with result args[4], then 6 < 6 fails at i=5 and args[5] is the default; with five
            // arguments i ends at 5 and null is returned.
            for(; i + 1 < args.Count; i++) {
                object set = args[i++].eval(ctx, bindingValue);
                bool equals = false;
                if(isValueNum || set.IsNumeric()) {
                    equals = valuef == set.ToFloat();
                }else {
                    equals = object.Equals(value, set);
                }
                if(equals) {
                    return args[i].eval(ctx, bindingValue);
                }
            }
            if(i < args.Count) {
                return args[i].eval(ctx, bindingValue);
            }

            return null;

        }

    }


    class RGBAExpr : ExprWithArgs {

        public override object eval(object ctx, bool bindingValue = true) {
            // Missing channels default to 0 and alpha to 255; each channel is masked to its low 8
            // bits, so 256 wraps to 0 rather than clamping.
            int red = args.Count > 0 ? args[0].eval(ctx, bindingValue).ToInt() : 0;
            int green = args.Count > 1 ? args[1].eval(ctx, bindingValue).ToInt() : 0;
            int blue = args.Count > 2 ? args[2].eval(ctx, bindingValue).ToInt() : 0;
            int alpha = args.Count > 3 ? args[3].eval(ctx, bindingValue).ToInt() : 255;
            // Packed as alpha, red, green, blue from the high byte down: rgba(255, 0, 0) gives
            // 0xFFFF0000.
            return (uint)((alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | blue & 255);
        }
    }


    class EffectExpr : ExprWithArgs {

        public override object eval(object ctx, bool bindingValue = true) {
            // Plays the named effect at volume 1 when a non-null name is given; the result is 0 in
            // every case.
            if(this.args.Count > 0){
                object name = args[0].eval(ctx, bindingValue);
                if(name != null){
                    AudioManager.PlayEffect(name.ToString(), 1f);
                }                
            }
            return 0;
        }
    }

    class MusicExpr : ExprWithArgs {

        public override object eval(object ctx, bool bindingValue = true) {
            // With no arguments music is stopped through AudioManager, while a null name stops it
            // through Audio.
            if(args.Count == 0) {
                AudioManager.StopMusic();
            }else {
                object name = args[0].eval(ctx, bindingValue);
                if(name == null){
                    Audio.StopMusic();
                }else {
                    float volume = Audio.MusicVolume;
                    Boolean loop = false;
                    // Optional loop flag from args[2] and volume from args[1], clamped to 0..1 so
                    // 1.5 becomes 1; without them the current Audio.MusicVolume and no looping are
                    // used.
                    if(args.Count > 2) {
                        loop = args[2].eval(ctx, bindingValue).ToBool();
                    }
                    if(args.Count > 1) {
                        volume = Mathf.Clamp(args[1].eval(ctx, bindingValue).ToFloat(), 0f, 1f);
                    }

                    AudioManager.PlayMusic(name.ToString(), volume, loop);
                }
            }
            return 0;
        }
    }

    class ContextExpr : ScriptExpr {

        public override object eval(object ctx, bool bindingValue = true) {
            // The $ keyword: yields the evaluation context itself.
            return ctx;
        }
    }

    class LogicAndExpr : ScriptExpr {

        private ScriptExpr left;
        private ScriptExpr right;

        public LogicAndExpr(ScriptExpr left, ScriptExpr right) {
            this.left = left;
            this.right = right;
        }

        public override object eval(object ctx, bool bindingValue = true) {
            // The land operator: a bitwise AND of both sides as ints, so 6 land 3 gives 2 (110 &
            // 011 = 010).
            return left.eval(ctx, bindingValue).ToInt() & right.eval(ctx, bindingValue).ToInt();
        }
    }

}
