/*
 * Extends dr.Location with inspector-set UI parameters for its map entry: image, title, lock,
 * unlock-rank texts and unlock button.
 */
using dr;

public class Location : dr.Location {
    public ui.Image.InspectorParams2 _MapImage;
    public ui.StaticText.InspectorParams _MapTitle;
    public ui.Image.InspectorParams2 _MapLock;
    public ui.StaticText.InspectorParams _MapUnlockRank;
    public ui.StaticText.InspectorParams _MapUnlockRank2;
    public ui.TextButton.InspectorParams2 _MapUnlockButton;
}
