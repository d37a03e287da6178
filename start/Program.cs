// The start: what Unity's player does for this game. Loads the first level, Menu, and runs the
// player loop, reading the player's mouse and keyboard as typed commands (see README.md).
using System;
using UnityEngine.StandIn;

public static class Program
{
	public static void Main()
	{
		// Unity loads the game's scripts (Assembly-CSharp) before the first scene.
		System.Reflection.Assembly.Load("Assembly-CSharp");
		Player.LoadLevel("Menu");
		Player.Run(Console.In, Console.Out);
	}
}
