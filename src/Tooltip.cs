using UnityEngine;
 
/// <summary>
/// Attribute that holds a tooltip text for a public field.
/// </summary>
 
 
public class Tooltip : PropertyAttribute
{
	public string EditorTooltip;
	/// <summary>
	/// Keeps the text exactly as passed, including null or empty.
	/// </summary>
	public Tooltip(string EditorTooltip)
	{
		this.EditorTooltip = EditorTooltip;
	}
}
