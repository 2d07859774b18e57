/*
 * Empty subclass; all behaviour is inherited from dr.ui.Fonts unchanged.
 */
using dr.ui;

public class Fonts : dr.ui.Fonts
{
}
