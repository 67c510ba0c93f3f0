/*
 * Preload fills missing texts: ZHCN and ENUS fall back to Name, and FRFR falls back to the
 * already-filled ENUS.
 */
using System;

public class StringProto : Proto
{
	public string ZHCN;

	public string ENUS;

	public string FRFR;

	public override void Preload()
	{
		this.name = this.Name;
		if (this.ZHCN == null)
		{
			this.ZHCN = this.Name;
		}
		if (this.ENUS == null)
		{
			this.ENUS = this.Name;
		}
		if (this.FRFR == null)
		{
			this.FRFR = this.ENUS;
		}
	}
}
