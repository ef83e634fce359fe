/*
 * Holds up to three recent chat lines for one bubble. Each Refresh escapes markup characters and
 * swaps known quick-message phrases for localized text. It then appends the message, publishes the
 * list through ChatMessages and calls OnChat. Setting Dismiss makes the next Refresh start from an
 * empty list.
 */
using System;
using System.Collections.Generic;
using Velleza;

namespace Taltetro.Table
{
    public class ChatBubble : UISprite, IBindingContext
    {
        public Action<Sprite2D> OnChat;
        public Action<Sprite2D> OnClear;
        public bool Dismiss;
        public Binding ChatMessages = new Binding();
        public Binding Pos = new Binding();
        public int No { get; set; }

        public override void Init()
        {
            base.Init();
            // Pos copies No only here, so a later change to No does not reach the binding.
            Pos.Value = No;
        }

        public void Clear()
        {
            OnClear?.Invoke(this);
        }

        public void Refresh(string msg)
        {
            List<string> messages = new List<string>();

            if (!Dismiss)
            {
                messages = ChatMessages.Value as List<string> ?? new List<string>();
            }

            Dismiss = false;

            // Drops the oldest line before appending, which keeps at most three lines: lines A, B,
            // C plus D become B, C, D.
            if (messages.Count == 3)
            {
                messages.RemoveAt(0);
            }

            if (msg.Contains("tableChatQuickMessage"))
            {
                msg = Locale.get(msg);
            }

            // Ampersands are escaped first, so the &lt; and &gt; produced next are not turned into
            // &amp;lt; and &amp;gt;.
            msg = msg.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");

            // Phrases are replaced wherever they appear in the text, not only as whole messages,
            // so a longer message containing one gets that part localized.
            msg = msg.Replace("Seri Lütfen!", Locale.get("tableChatQuickMessage0"));
            msg = msg.Replace("Tebrikler", Locale.get("tableChatQuickMessage1"));
            msg = msg.Replace("Teşekkürler", Locale.get("tableChatQuickMessage2"));
            msg = msg.Replace("Bol Şanslar", Locale.get("tableChatQuickMessage3"));

            msg = msg.Replace("Hurry Up", Locale.get("tableChatQuickMessage0"));
            msg = msg.Replace("Congratulations", Locale.get("tableChatQuickMessage1"));
            msg = msg.Replace("Thanks", Locale.get("tableChatQuickMessage2"));
            msg = msg.Replace("Good Luck", Locale.get("tableChatQuickMessage3"));

            msg = msg.Replace("Schneller Bitte", Locale.get("tableChatQuickMessage0"));
            msg = msg.Replace("Gratulation", Locale.get("tableChatQuickMessage1"));
            msg = msg.Replace("Dankeschön", Locale.get("tableChatQuickMessage2"));
            msg = msg.Replace("Viel Glück", Locale.get("tableChatQuickMessage3"));
            
            messages.Add(msg);

            ChatMessages.Value = messages;

            OnChat?.Invoke(this);
        }
    }
}
