/*
 * Turns an expression string into a tree of ScriptExpr nodes with a recursive-descent parser over
 * the token list from ScriptTokenizer. Parse tokenizes once; each precedence level then calls the
 * next tighter level and loops while its own operator is at the head of the list, consuming tokens
 * with Use. From loosest to tightest the levels are: ; blocks, ?:, ??, and/or/assignment,
 * comparison, %, + and -, * and /, land, the | formatter, then [ ] and . access on single terms.
 * Plain variable names met outside a . member are recorded once in Bindings. Syntax errors throw
 * with the text of the token where parsing stopped.
 */
using velleza.util;
using System;
using System.Collections.Generic;
using static velleza.binding.ScriptTokenizer;

namespace velleza.binding {

    class ScriptParser {
        /// <summary>
        /// Names in first-seen order without duplicates; Script.compile copies this list into the
        /// compiled script.
        /// </summary>
        public List<String> Bindings = new List<String>();

        /// <summary>
        /// Consumed from the front: Use removes index 0, so Token shows the next unread token and
        /// is null once every token is used.
        /// </summary>
        private List<ScriptTokenizer.Token> Tokens;
        private ScriptTokenizer.Token Token {get {return Tokens.Count > 0 ? Tokens[0] : null;}}
        private void Use() {Tokens.RemoveAt(0);}
       
        /// <summary>
        /// Bindings is never cleared here, so each expression needs its own parser instance, as
        /// compile provides.
        /// </summary>
        public ScriptExpr Parse(String expression) {
            Tokens = new ScriptTokenizer().Split(expression);
            // Parsing stops after the top-level block; any tokens still left are not examined.
            return Block();
        }

        /// <summary>
        /// Looks ahead at any position without consuming; a position past the end counts as no
        /// match, otherwise the token's own Test decides.
        /// </summary>
        private bool Test(ScriptTokenizer.Token.TokenType type, String value = null, int index = 0){
            if(index >= Tokens.Count) {
                return false;
            }
            return Tokens[index].Test(type, value);
        }

        /// <summary>
        /// A single expression is returned as is; a ; after it builds a BlockExpr instead. Example:
        /// "a = 1; b = 2" gives a block of two assignments, and a trailing ; is accepted because
        /// the next Ternary finds no token and returns null. The loop also stops at a } without
        /// consuming it, leaving that to the { case in Single.
        /// </summary>
        private ScriptExpr Block(){
            ScriptExpr expr = Ternary();
            if(Test(Token.TokenType.Symbol, ";")) {
                Use();
                BlockExpr block = new BlockExpr();
                block.expressions.Add(expr);
                while(!Test(Token.TokenType.Symbol, "}")) {
                    expr = Ternary();
                    if(expr == null) {
                        break;
                    }
                    block.expressions.Add(expr);
                    if(Test(Token.TokenType.Symbol, ";")){
                        Use();
                    }else {
                        break;
                    }
                }
                return block;
            }else {
                return expr;
            }            
        }

        /// <summary>
        /// Right-associative: both branches are parsed by Ternary itself, so "a ? b : c ? d : e"
        /// groups as a ? b : (c ? d : e), and the fail branch absorbs any further ?, which ends the
        /// loop.
        /// </summary>
        private ScriptExpr Ternary(){
            ScriptExpr condition = If();
            if(condition == null) {
                return null;
            }
            while(true) {
                if(Test(Token.TokenType.Symbol, "?")) {
                    Use();
                    ScriptExpr success = Ternary();
                    if(!Test(Token.TokenType.Symbol, ":")) {
                        throw new Exception(": expected before "+Token?.Value);
                    }
                    Use();
                    ScriptExpr fail = Ternary();
                    condition = new TernaryExpr(condition, success, fail);    
                }else{
                    break;
                }
            }
            return condition;
        }

        /// <summary>
        /// "a ?? b" builds an IfExpr yielding b when a is truthy and null otherwise; chains group
        /// from the left, so "a ?? b ?? c" tests the result of the first IfExpr.
        /// </summary>
        private ScriptExpr If() {
            ScriptExpr condition = AndOrAssign();
            if(condition == null) {
                return null;
            }
            while(true) {
                if(Test(Token.TokenType.Symbol, "??")) {
                    Use();
                    ScriptExpr action = AndOrAssign();
                    condition = new IfExpr(condition, action);    
                }else{
                    break;
                }
            }
            return condition;
        }

        /// <summary>
        /// Both symbol and word spellings are accepted for and/or. Assignment sits on this level
        /// but its right side is a full Ternary, so "x = a ? 1 : 2" assigns the ternary result and
        /// "a = b = 3" assigns 3 to b and then to a. Comparisons bind tighter, so "a &lt; 1
        /// &amp;&amp; b" is (a &lt; 1) &amp;&amp; b.
        /// </summary>
        private ScriptExpr AndOrAssign(){
            ScriptExpr left = Compare();
            if(left == null) {
                return null;
            }
            while(true) {
                if(Test(Token.TokenType.Symbol, "&&") || Test(Token.TokenType.Ident, "and")) {
                    Use();
                    left = new AndExpr(left, Compare());    
                }else if(Test(Token.TokenType.Symbol, "||") || Test(Token.TokenType.Ident, "or")) {
                    Use();
                    left = new OrExpr(left, Compare());    
                }else if(Test(Token.TokenType.Symbol, "=")) {
                    Use();
                    left = new AssignExpr(left, Ternary());    
                }else{
                    break;
                }    
            }    
            return left;
        }

        /// <summary>
        /// "&lt;&gt;" is a second spelling of !=. Comparisons chain from the left, so "1 &lt; 2
        /// &lt; 3" compares the result of 1 &lt; 2 with 3.
        /// </summary>
        private ScriptExpr Compare(){
            ScriptExpr left = Mod();
            if(left == null) {
                return null;
            }
            while(true) {
                if(Test(Token.TokenType.Symbol, "<")) {
                    Use();
                    left = new LtExpr(left, Mod());    
                }else if(Test(Token.TokenType.Symbol, "<=")) {
                    Use();
                    left = new LeExpr(left, Mod());    
                }else if(Test(Token.TokenType.Symbol, ">")) {
                    Use();
                    left = new GtExpr(left, Mod());    
                }else if(Test(Token.TokenType.Symbol, ">=")) {
                    Use();
                    left = new GeExpr(left, Mod());    
                }
                else if(Test(Token.TokenType.Symbol, "==")) {
                    Use();
                    left = new EqExpr(left, Mod());    
                }else if(Test(Token.TokenType.Symbol, "!=") || Test(Token.TokenType.Symbol, "<>")) {
                    Use();
                    left = new NeqExpr(left, Mod());    
                }else {
                    break;
                }
            }
            return left;
        }

        /// <summary>
        /// % binds looser than + and -, unlike C#: "1 + 2 % 2" parses as (1 + 2) % 2.
        /// </summary>
        private ScriptExpr Mod(){
            ScriptExpr left = Add();
            if(left == null) {
                return null;
            }
            while(true) {
                if(Test(Token.TokenType.Symbol, "%")) {
                    Use();
                    left = new ModExpr(left, Add());    
                }else{
                    break;
                }
            }
            return left;
        }

        /// <summary>
        /// Left-associative: "5 - 2 - 1" becomes SubExpr(SubExpr(5, 2), 1).
        /// </summary>
        private ScriptExpr Add(){
            ScriptExpr left = Mul();
            if(left == null) {
                return null;
            }
            while(true) {
                if(Test(Token.TokenType.Symbol, "+")) {
                    Use();
                    left = new AddExpr(left, Mul());    
                }else if(Test(Token.TokenType.Symbol, "-")) {
                    Use();
                    left = new SubExpr(left, Mul());    
                }else{
                    break;
                }
            }
            return left;
        }

        /// <summary>
        /// The land word binds tighter than * and /, so "a * b land c" is a * (b land c).
        /// </summary>
        private ScriptExpr Mul(){
            ScriptExpr left = LogicAnd();
            if(left == null) {
                return null;
            }
            while(true) {
                if(Test(Token.TokenType.Symbol, "*")) {
                    Use();
                    left = new MulExpr(left, LogicAnd());    
                }else if(Test(Token.TokenType.Symbol, "/")) {
                    Use();
                    left = new DivExpr(left, LogicAnd());    
                }else{
                    break;
                }
            }
            return left;
        }

        private ScriptExpr LogicAnd() {
            ScriptExpr left = Format();
            if(left == null) {
                return null;
            }
            while(true) {
                if(Test(Token.TokenType.Ident, "land")) {
                    Use();
                    left = new LogicAndExpr(left, Format());    
                }else{
                    break;
                }
            }
            return left;
        }

        /// <summary>
        /// The formatter pipe binds tighter than all arithmetic, so "a + b | money" formats only b.
        /// Its right side is parsed as an accessor term, so a bare name after | is also recorded in
        /// Bindings.
        /// </summary>
        private ScriptExpr Format() {
            ScriptExpr left = Accessor();
            if(left == null) {
                return null;
            }
            while(true) {
                if(Test(Token.TokenType.Symbol, "|")) {
                    Use();
                    left = new FormatExpr(left, Accessor());    
                }else{
                    break;
                }
            }
            return left;
        }

        /// <summary>
        /// Postfix access on one term, looping so that a.b[0].c is built left to right, each step
        /// wrapping the previous root.
        /// </summary>
        private ScriptExpr Accessor() {
            ScriptExpr root = Single();
            if(root == null) {
                return null;
            }
            while(true) {
                if(Test(Token.TokenType.Symbol, "[")) {
                    Use();
                    // The index is a full Ternary, so any expression may appear inside the
                    // brackets.
                    root = new ArrayExpr(root, Ternary());
                    if(!Test(Token.TokenType.Symbol, "]")) {
                        throw new Exception("] expected before " + Token?.Value);
                    }
                    Use();
                }else if(Test(Token.TokenType.Symbol, ".")){
                    Use();
                    // Member names are parsed without being added to Bindings. A ^name or @name
                    // result takes the current root as its Root; a plain name becomes a
                    // PropertyExpr on the root.
                    ScriptExpr child = Single(false);
                    GetChildExpr childExpr = child as GetChildExpr;
                    if(childExpr != null) {
                        childExpr.Root = root;
                        root = child;
                    }else {
                        GetBehaviourExpr childBehaviourExpr = child as GetBehaviourExpr;
                        if(childBehaviourExpr != null) {
                            childBehaviourExpr.Root = root;
                            root = child;
                        }else {
                            // Reserved words such as true or @index, and numbers, after a dot are
                            // not VariableExpr nodes and throw here.
                            root = new PropertyExpr(root, (child as VariableExpr ?? throw new Exception("Name expected after .")).name);
                        }
                    }
                    
                }else {
                    break;
                }
            }
            return root;
        }

        /// <summary>
        /// addToBindings is false only for names after a dot. Only one term is taken; operators are
        /// left to the callers.
        /// </summary>
        private ScriptExpr Single(Boolean addToBindings = true){
            ScriptTokenizer.Token token = Token;
            if(token == null) {
                return null;
            }
            switch(token.Type){
                case Token.TokenType.Color:{
                    Use();
                    // A # is prepended to the token text before Parser.parseColor reads it.
                    return new ConstantExpr(Parser.parseColor("#"+token.Value));
                }
                case Token.TokenType.Number:{
                    Use();
                    // A decimal point picks float, otherwise int: "2" gives an int and "2.5" a
                    // float.
                    return new ConstantExpr(token.Value.Contains('.') ? token.Value.ToFloat() : token.Value.ToInt());
                }
                case Token.TokenType.String:{
                    Use();
                    return new ConstantExpr(token.Value);
                }
                case Token.TokenType.Ident:{
                    Use();
                    // These reserved words are matched before the prefix checks in default, so
                    // @index and the others never become GetBehaviourExpr lookups and cannot serve
                    // as variable names.
                    switch(token.Value) {
                        case "$":{
                            return new ContextExpr();
                        }
                        case "true":{
                            return new ConstantExpr(true);
                        }
                        case "false":{
                            return new ConstantExpr(false);
                        }
                        case "null":{
                            return new ConstantExpr(null);
                        }
                        case "@index":{
                            return new ListIndexExpr();
                        }
                        case "@iterator":{
                            return new ListIteratorExpr();
                        }
                        case "@count":{
                            return new ListCountExpr();
                        }
                        case "@last":{
                            return new ListLastExpr();
                        }
                        case "@first":{
                            return new ListFirstExpr();
                        }
                        case "@anim":{
                            return new AnimationExpr();
                        }
                        case "@key":{
                            return new KeyExpr();
                        }
                        case "@sender":{
                            return new SenderExpr();
                        }
                        case "@scene":{
                            return new SceneExpr();
                        }
                        case "@stage":{
                            return new StageExpr();
                        }
                        case "@this":{
                            return new ThisExpr();
                        }
                        // Each of these words must be followed by a parenthesized argument list,
                        // which ArgsExpr builds.
                        case "call":{
                            return ArgsExpr(new CallExpr());
                        }
                        case "load":{
                            return ArgsExpr(new LoadExpr());
                        }
                        case "locale":{
                            return ArgsExpr(new LocaleExpr());
                        }
                        case "later":{
                            return ArgsExpr(new LaterExpr());
                        }
                        case "switch":{
                            return ArgsExpr(new SwitchExpr());
                        }
                        case "rgba":{
                            return ArgsExpr(new RGBAExpr());
                        }
                        case "music":{
                            return ArgsExpr(new MusicExpr());
                        }
                        case "effect":{
                            return ArgsExpr(new EffectExpr());
                        }
                        default: {
                            // ^ asks for a named child and @ for a named behaviour; the prefix is
                            // stripped and the rest trimmed, and neither is recorded in Bindings.
                            if(token.Value.StartsWith('^')){
                                return new GetChildExpr(token.Value.Substring(1).Trim());
                            }else if(token.Value.StartsWith('@')){
                                return new GetBehaviourExpr(token.Value.Substring(1).Trim());
                            }
                            // Contains keeps each name once, so "a + a" records a single binding.
                            if(addToBindings && !Bindings.Contains(token.Value)){
                                Bindings.Add(token.Value);
                            }
                            return new VariableExpr(token.Value);
                        }
                    }
                    
                    
                }

                case Token.TokenType.Symbol:{
                    switch(token.Value) {
                        // Unary ! and - take only an accessor term, so "!a.b" negates a.b while
                        // "-a * b" is (-a) * b.
                        case "!":{
                            Use();
                            return new NotExpr(Accessor());
                        }
                        case "(":{
                            Use();
                            ScriptExpr value = Ternary();
                            if(!Test(Token.TokenType.Symbol, ")")){
                                throw new Exception(") expected before "+Token?.Value);
                            }
                            Use();
                            return value;
                        }
                        // A braced group is parsed as a full Block, so ; sequences are allowed
                        // inside, and a closing } must follow.
                        case "{":{
                            Use();
                            ScriptExpr block = Block();
                            if(!Test(Token.TokenType.Symbol, "}")){
                                throw new Exception(") expected before "+Token?.Value);
                            }
                            Use();
                            return block;
                        }
                        case "-":{
                            Use();
                            return new NegExpr(Accessor());
                        }
                    }
                // An unmatched symbol is not consumed, so the error below reports that symbol
                // itself.
                break;
                }
            
            }
            throw new Exception("Unexpected token "+Token?.Value);
        }

        /// <summary>
        /// Accepts "()" or comma-separated Ternary expressions and requires the closing ); args is
        /// replaced, not appended to. Example: "rgba(255, 0, 0)" leaves three ConstantExpr
        /// arguments.
        /// </summary>
        private ScriptExpr ArgsExpr(ExprWithArgs argExpr) {
            if(!Test(Token.TokenType.Symbol, "(")){
                throw new Exception("( expected before "+Token?.Value);
            }
            Use();
            argExpr.args = new List<ScriptExpr>();
            if(Test(Token.TokenType.Symbol, ")")){
                Use();
            }else {
                while(true) {
                    argExpr.args.Add(Ternary());
                    if(Test(Token.TokenType.Symbol, ",")){
                        Use();
                    }else{
                        break;
                    }
                }
                if(Test(Token.TokenType.Symbol, ")")){
                    Use();
                }else {
                    throw new Exception("Unexpected token "+Token?.Value);
                }
            }
            return argExpr;
        }

    }
    
}
