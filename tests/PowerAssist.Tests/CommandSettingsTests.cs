/*
 * Checks that the command line refuses conflicting or out-of-range options: each case runs the
 * program through Utility.Run and expects its error text in the output and a nonzero exit code.
 */
namespace PowerAssist.Tests;

public class CommandSettingsTests
{
    /// <summary>
    /// xUnit puts the first value of each row into error and gathers the rest into the params
    /// array, so each row reads as the expected message followed by the exact command line.
    /// </summary>
    [Theory]
    [InlineData("It is invalid to specify both --import and --export", "config", "x.yaml", "--import", "--export")]
    [InlineData("No --import or --export option has been specified", "config", "x.yaml")]
    [InlineData("It is invalid to specify public community strings on an export", "config", "x.yaml", "--export", "--publiccommunitystring2", "c")]
    [InlineData("It is invalid to specify authentication secret strings on an export", "config", "x.yaml", "--export", "--authenticationsecret1", "a")]
    [InlineData("It is invalid to specify privacy secret strings on an export", "config", "x.yaml", "--export", "--privacysecret2", "p")]
    [InlineData("It is invalid to specify user name strings on an export", "config", "x.yaml", "--export", "--username1", "u")]
    [InlineData("The value for seconds must be greater than 0", "console", "-s", "0")]
    public void InvalidOptionsAreRefused(string error, params string[] args)
    {
        var (exitCode, output) = Utility.Run(args);

        Assert.Contains(error, output);
        Assert.NotEqual(0, exitCode);
    }
}
