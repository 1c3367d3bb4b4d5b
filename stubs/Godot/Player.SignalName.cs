// Stand-in for the Godot engine's C# source generator, which writes Player.SignalName from the
// [Signal] delegates in src/Player.cs.
using Godot;

public partial class Player
{
    public class SignalName
    {
        public static readonly StringName ExhaustedChanged = "ExhaustedChanged";
        public static readonly StringName StoneCountChanged = "StoneCountChanged";
    }
}
