/*
 * Marker device; BaseDesign treats selecting it as raising block columns.
 */
using UnityEngine;

public class AddBlockTool : Device {
}
