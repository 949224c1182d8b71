/*
 * Plays the start screen and one menu click, and expects the menu, its version text, then the
 * creation-method screen in the output.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void TheStartOpensTheMenuAndItsButtonsLeadOn()
    {
        using (var run = new GameRun())
        {
            string output = run.Play("screen", "click StateMenu.OnClick_AddMonster");
            Assert.Contains("screen: StateMenu", output);
            Assert.Contains("[text_version] 1.0", output);
            Assert.Contains("screen: StateSelectCreationMethod", output);
        }
    }
}
