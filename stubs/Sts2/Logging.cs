// Plain stand-in for the game's MegaCrit.Sts2.Core.Logging namespace.
using System;

namespace MegaCrit.Sts2.Core.Logging;

public class Logger(string name)
{
    public void Info(string message) => Console.WriteLine($"[{name}] INFO {message}");

    public void Error(string message) => Console.WriteLine($"[{name}] ERROR {message}");
}
