/*
 * Lists three selection modes with explicit integer values 0, 1 and 2.
 */
namespace Selection
{
  public enum SelectionMode
  {
    Default   = 0,
    Alternate = 1,
    Extended  = 2
  }
}
