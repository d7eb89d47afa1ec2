/*
 * Marker device; BaseDesign treats selecting it as clearing devices or lowering columns.
 */
using UnityEngine;

public class RemoveBlockTool : Device {
}
