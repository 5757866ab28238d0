/*
 * Settings for the console command; they add nothing to the inherited refresh interval and its
 * check.
 */
using System.Diagnostics.CodeAnalysis;
using Spectre.Console;
using Spectre.Console.Cli;

namespace PowerAssistUtility.Commands.Settings
{
    [SuppressMessage("ReSharper", "ClassWithVirtualMembersNeverInherited.Global")]
    internal class ConsoleSettings: SecondSettings
    {
        
    }
}
