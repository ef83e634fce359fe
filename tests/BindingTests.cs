using System;
using System.Collections.Generic;
using System.IO;
using Velleza;
using Xunit;

/// <summary>Bindings, and layouts built by XmlLoader: bound members, buttons and script commands.</summary>
[Collection("Stage2D")]
public class BindingTests
{
    public class BindingTestPanel : Group2D, IBindingContext
    {
        public Binding Amount = new Binding(5);
    }

    public class BindingTestOpened : Group2D
    {
        public object First, Second, Third;

        public override void Init()
        {
            First = Script.Arg(0);
            Second = Script.Arg(1);
            Third = Script.Arg(2);
        }
    }

    /// <summary>
    /// A 3000x1920 screen shows the 1440x960 design at scale 2, 60 px in from the left, so design
    /// 0..100 x 0..50 is screen 60..260 x 0..100.
    /// </summary>
    static void SetupStage()
    {
        Stage2D.Setup(new Point2D(1440, 960));
        Stage2D.I.Resize(3000, 1920);
    }

    static void Tap(float x, float y)
    {
        Input.dispatchPointer(Input.PointerDown, x, y);
        Input.dispatchPointer(Input.PointerUp, x, y);
    }

    static BindingTestPanel LoadPanelWithButton(string script)
    {
        var panel = (BindingTestPanel)XmlLoader.loadFromString(
            "<BindingTestPanel><UISprite Width='100' Height='50'><ButtonBehaviour OnClick='" + script + "'/></UISprite></BindingTestPanel>");
        Stage2D.I.AddChild(panel);
        return panel;
    }

    [Fact]
    public void OpenCommandLoadsALayoutWhoseModuleReadsTheScriptArguments()
    {
        SetupStage();
        CmdScript.Register();
        GameActivity.I ??= new GameActivity();
        var file = Path.Combine(AppContext.BaseDirectory, "assets", "layout/test/opened.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "<BindingTestOpened/>");
        var panel = LoadPanelWithButton("open layout/test/opened.xml 7 {Amount}");
        panel.Amount.Value = 12;

        Tap(100, 50);
        var opened = Stage2D.I.GetChild<BindingTestOpened>();
        Assert.Equal("7", opened.First);
        Assert.Equal(12, opened.Second);
        Assert.Null(opened.Third);
        // The arguments belong to that load only.
        Assert.Null(Script.Arg(0));
    }
}
