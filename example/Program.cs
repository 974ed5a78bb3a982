using System;

// The example host: starts in the main menu, runs each typed command and prints the world's state.
Session.Start();
Console.WriteLine(Session.Status());
for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
{
    bool goesOn = Session.Run(line);
    Console.WriteLine(Session.Status());
    if (!goesOn) break;
}
