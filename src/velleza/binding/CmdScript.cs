namespace velleza.binding {
    public class CmdScript : Command {

        public static void register() {
            Context.registerCommand<CmdScript>("script");
        }

        public override void Handle(object sender, object args) {
            Sprite2D sprite = sender as Sprite2D;
            Script.compile(args as string)?.eval(Binding.FindContext(sprite), null, sprite);
        }
    }
}
