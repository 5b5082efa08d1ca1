using System;
using System.Globalization;

// Reads one command a line: a button's number clicks it, "wait S" lets S seconds pass.
GameHost host = new GameHost(Array.IndexOf(args, "--show-recipes") >= 0);
Console.WriteLine(host.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
	string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	int number;
	float seconds;
	if (words.Length == 1 && int.TryParse(words[0], out number) && host.Click(number))
		Console.WriteLine(host.Screen());
	else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0)
	{
		host.Wait(seconds);
		Console.WriteLine(host.Screen());
	}
	else
		Console.WriteLine("? no such button or command: " + line);
}
