/*
 * Holds the five action buttons that FileEditorPanel adds to its view and wires to its file
 * handlers.
 */
using UnityEngine;

public class FileActionPanel : Panel
{
    public dfControl addButton;
    public dfControl delButton;
    public dfControl playButton;
    public dfControl publishButton;
    public dfControl editButton;
}
