// The start: the host loads the plug-in and brings the game up, then each line typed goes to
// the game console until the input ends.
Host.Start();
for (string line; (line = System.Console.ReadLine()) != null;)
    Console.instance.TryRunCommand(line);
