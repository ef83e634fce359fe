/*
 * Renders one table chat entry as font markup, showing the nick in a per-player color and then the
 * message, with &, < and > escaped in both. Colors come from the comma-separated NickColors and
 * are cycled by player index, e.g. three colors and index 4 pick the second.
 */
using System;
using Velleza;



namespace Taltetro {
  public class TableChatRow : Velleza.HtmlLabel {
    public Dynamic Row { get; set; }
    public string FaceNick { get; set; }
    public string FaceMessage { get; set; }
    public string FontSize { get; set; }
    public string NickColors { get; set; }

    public override void Init()
    {
      base.Init();
      var nick = Row[ "Nick" ] as string;
      var message = Row[ "Message" ] as string;
      var playerIndex = Row.ToInt( "PlayerIndex" );
      var colors = NickColors != null ? NickColors.Split(",") : new string[] { "#fff" };
      var color = colors.Length < 0 ? "#fff" : colors[playerIndex % colors.Length];
      // The ampersand is replaced first so that the entities added after it are not escaped again.
      message = message.Replace( "&", "&amp;" ).Replace( "<", "&lt;" ).Replace( ">", "&gt;" );
      nick = nick.Replace( "&", "&amp;" ).Replace( "<", "&lt;" ).Replace( ">", "&gt;" );

      Text = $"<Font Color=\"{color}\" Face=\"{FaceNick}\" ScaleX=\".84\" Size=\"{FontSize}\">{nick}: </Font><Font Face=\"{FaceMessage}\" Size=\"{FontSize}\">{message}</Font>";

    }
  }
}
