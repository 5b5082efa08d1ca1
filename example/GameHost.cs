using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Plays the engine's part for one CookBook, as a scene would hold it: the inspector's values and
// blank art, Start once, then Update and OnGUI each frame, and a click turned into GUI.Button results.
public class GameHost
{
	public const float FRAME = 0.0625f;
	public readonly CookBook book = new CookBook();
	public List<GUI.Draw> drawn;

	public GameHost(bool showRecipes)
	{
		book.MAX_DIFFICULTY = 7;
		book.MAX_COMPLEXITY = 5;
		book.difficulty = 3;
		book.complexity = 2;
		book.DEBUG_SHOW_RECIPES = showRecipes;
		book.dishes = Textures("dish", 7);
		book.components = Textures("ingredient", 5);
		book.redX = Blank("redX");
		book.bartex = Blank("bar");
		book.bgTex = Blank("bg");
		book.titlecard = Blank("titlecard");
		book.ticketStyle = new GUIStyle();
		book.noStyle = new GUIStyle();
		book.moneyStyle = new GUIStyle();
		book.tutStyle = new GUIStyle();
		book.SendMessage("Start");
		Show(null);
	}

	static Texture2D Blank(string name)
	{
		return new Texture2D(64, 64) { name = name };
	}

	static Texture2D[] Textures(string name, int count)
	{
		Texture2D[] textures = new Texture2D[count];
		for (int i = 0; i < count; i++)
			textures[i] = Blank(name + i);
		return textures;
	}

	// Two OnGUI passes, as the engine makes for each event: the layout or the click, then the repaint that is shown.
	void Show((float, float)? click)
	{
		GUI.click = click;
		GUI.drawn = new List<GUI.Draw>();
		book.SendMessage("OnGUI");
		GUI.click = null;
		GUI.drawn = drawn = new List<GUI.Draw>();
		book.SendMessage("OnGUI");
	}

	// Lets the frames of so many seconds pass.
	public void Wait(float seconds)
	{
		Time.deltaTime = FRAME;
		for (int frames = (int)Math.Round(seconds / FRAME); frames > 0; frames--)
		{
			book.SendMessage("Update");
			Show(null);
		}
	}

	// The screen's buttons, in the order they are numbered.
	public List<GUI.Draw> Buttons()
	{
		return drawn.FindAll(draw => draw.kind == "button");
	}

	// Clicks the centre of the screen's button of that number, counted from 1; false when there is none.
	public bool Click(int number)
	{
		List<GUI.Draw> buttons = Buttons();
		if (number < 1 || number > buttons.Count)
			return false;
		Rect rect = buttons[number - 1].rect;
		Show((rect.x + rect.width / 2, rect.y + rect.height / 2));
		return true;
	}

	public string Screen()
	{
		StringBuilder text = new StringBuilder();
		int number = 0;
		foreach (GUI.Draw draw in drawn)
			text.Append(draw.kind == "button" ? "[" + ++number + "] " : "    ").Append(draw).Append('\n');
		return text.ToString();
	}
}
