using System.Linq;

namespace Velleza
{
    /// <summary>
    /// The commands that layout scripts can run besides their context's methods.
    /// </summary>
    public static class CmdScript
    {
        /// <summary>
        /// open PATH ARGS..., close, goto PATH, play STATES.
        /// </summary>
        public static void Register()
        {
            Context.registerCommand<Open>("open");
            Context.registerCommand<Close>("close");
            Context.registerCommand<Goto>("goto");
            Context.registerCommand<Play>("play");
        }

        /// <summary>
        /// Loads the layout at PATH onto the stage; its modules read ARGS with Script.Arg in Init.
        /// </summary>
        class Open : Command
        {
            public override void Handle(object sender, object args)
            {
                var words = (object[])args;
                Stage2D.I.AddChild(Script.Open((string)words[0], words.Skip(1).ToArray()));
            }
        }

        /// <summary>
        /// Removes the dialog or module that holds the sender: its ancestor placed on the stage or
        /// on a scene.
        /// </summary>
        class Close : Command
        {
            public override void Handle(object sender, object args)
            {
                var sprite = (Sprite2D)sender;
                while (sprite.Parent != null && sprite.Parent != Stage2D.I && !(sprite.Parent is Scene2D))
                    sprite = sprite.Parent;
                sprite.RemoveSelf();
            }
        }

        /// <summary>
        /// Replaces the current scene with the layout at PATH.
        /// </summary>
        class Goto : Command
        {
            public override void Handle(object sender, object args)
            {
                Scene2D.GotoByLayout((string)((object[])args)[0]);
            }
        }

        /// <summary>
        /// Plays the animation states STATES (comma-separated) on the whole stage.
        /// </summary>
        class Play : Command
        {
            public override void Handle(object sender, object args)
            {
                Stage2D.I.Animation = (string)((object[])args)[0];
            }
        }
    }
}
