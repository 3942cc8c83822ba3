// Stand-in for an Android device: starts the app and takes the user's commands, one a line, from
// standard input; the screen is printed after each command, and again when it changes later.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidStandIn
{
    public static class Program
    {
        public static int Main()
        {
            var commands = new BlockingCollection<string>();
            Task.Run(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            });

            var phone = new Phone();
            string shown = phone.Start();
            Console.Write(shown);
            while (!phone.Quit)
            {
                if (commands.TryTake(out string command, 100))
                {
                    if (command.Trim() == "")
                    {
                        continue;
                    }
                    Console.WriteLine("> " + command);
                    try
                    {
                        shown = phone.Do(command);
                        Console.Write(shown);
                    }
                    catch (Exception e) when (e is ArgumentException || e is FormatException)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
                else if (commands.IsCompleted)
                {
                    break;
                }
                else
                {
                    // A change that comes later: a timer, a reply.
                    phone.RunUntilSettled(TimeSpan.FromMilliseconds(100));
                    string screen = phone.Screen();
                    if (screen != shown)
                    {
                        shown = screen;
                        Console.Write(shown);
                    }
                }
            }
            return 0;
        }
    }
}
