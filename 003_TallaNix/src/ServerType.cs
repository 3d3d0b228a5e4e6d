namespace TallaNix
{
	public enum ServerType
	{
		//
		//	Same order as in form
		//
		Local,
		/// <summary>
		/// Order must match the choices on the form, since values map to positions there.
		/// </summary>
		Remote
	}
}
