using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace HostServices
{
	/// <summary>
	/// Actions that support project & sheet editing should implement this interface
	/// </summary>
	public interface IProjectAction:valleNia.IexnBaseAction
	{
		/// <summary>
		/// Quantos Project
		/// </summary>
		valleNia.IProjectDomainExt Proj { get; set; }

	}

}
