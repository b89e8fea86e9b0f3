/*
 * Pins down the page-list parsers. GetPageList expands each comma-separated item as written, while
 * GetPage swaps reversed bounds, keeps within the count and returns null on empty or unparsable
 * input.
 */
using Xunit;

public class UtilTests
{
    [Fact]
    public void GetPageListFollowsItsRangeRules()
    {
        Assert.Equal(new[] { 1, 3, 4, 5 }, Util.GetPageList("1,3-5"));
        Assert.Equal(new[] { 5, 4, 3 }, Util.GetPageList("5-3"));
        // A range with one bound missing gives that single page, so "-4" and "4-" each give 4.
        Assert.Equal(new[] { 4, 4, 2 }, Util.GetPageList("-4,4-,2-2"));
        // Empty items and "0-0" add nothing, and repeats are kept.
        Assert.Equal(new[] { 7, 7 }, Util.GetPageList("7,,0-0,7"));
        Assert.Throws<System.FormatException>(() => Util.GetPageList("1,x"));
    }

    [Fact]
    public void GetPageSwapsBoundsAndKeepsWithinTheCount()
    {
        Assert.Equal(new[] { 3, 1, 2 }, Util.GetPage("3,1-2", 5));
        Assert.Equal(new[] { 2, 3, 4, 5 }, Util.GetPage("5-2", 5));
        Assert.Equal(new[] { 4, 5, 1, 2 }, Util.GetPage("4-9,7,1-2,2-1", 5));
        // With a count of -1, pages 0 and 8 come through unclipped.
        Assert.Equal(new[] { 0, 8, 1, 2 }, Util.GetPage("0,8,-2", -1));
        Assert.Null(Util.GetPage("", 5));
        Assert.Null(Util.GetPage("1,x", 5));
    }
}
