using System;

// The start: the main menu, then one typed command a line from standard input; after each, what
// the screen shows. The end of input, or Quit, ends the run.
var session = new Session();
Console.WriteLine(session.Screen());
string command;
while (!session.Tree.HasQuit && (command = Console.ReadLine()) != null)
{
    if (command.Trim().Length > 0)
    {
        Console.WriteLine($"> {command}");
        Console.WriteLine(session.Run(command));
    }
}
