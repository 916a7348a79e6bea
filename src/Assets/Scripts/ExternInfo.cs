/*
 * Holds text lines that effect parsing splits on ':' into fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExternInfo : MonoBehaviour 
{
	public string Content=string.Empty;
	public List<string> Externs = new List<string>();
}
