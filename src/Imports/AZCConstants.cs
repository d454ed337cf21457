/*
 * Project status codes for the generic services, each pinned to an explicit value from 0 to 5.
 */
namespace AZCGenericSvcs
{
	#region Enumerations


	public enum EAZCTEFProjectStatus
	{ 
		azTEFNotRegAsBuilt     = 0,
		azTEFNotRegistered     = 1,
		azTEFAsBuiltPreProject = 2,
		azTEFAsBuilt           = 3,
		azTEFProject           = 4,
		azTEFCommittedProject  = 5,

	}
	#endregion  //  Enumerations
}
