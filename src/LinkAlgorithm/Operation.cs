/*
 * Selects whether LinkTraitView edits an existing link trait row or fills a new one.
 */
namespace MMCLinkAlgorithm.LinkAlgorithm
{
    public enum Operation
    {
        Modify,
        New
    }
}
