/// <summary>
/// Holds nine ulong masks and five int values and compares two instances through == and !=, which
/// check every field, while GetHashCode and Equals defer to object.
/// </summary>
public class FingerPrint {

	//Noir / Blanc
	public ulong
	pions,
	tours,
	cavals, 
	fous, 
	reine, 
	roi,
	blacks, 
	whites,
	passant;
	
	public int
	peutPetitRoqueBlancs,
	peutGrandRoqueBlancs,
	peutPetitRoqueNoirs,
	peutGrandRoqueNoirs,
	white;

	/// <summary>
	/// These two inherit object's behaviour rather than comparing fields the way == does.
	/// </summary>
	public override int GetHashCode ()
	{
		return base.GetHashCode ();
	}
	public override bool Equals ( System.Object obj )
	{
		return base.Equals(obj);
	}
	
	public static bool operator == ( FingerPrint x, FingerPrint y )
	{
		// The result is true only when all fourteen fields match; Equals is never consulted here.
		return x.pions == y.pions
			&& x.tours == y.tours
				&& x.cavals == y.cavals
				&& x.fous == y.fous
				&& x.reine == y.reine
				&& x.roi == y.roi
				&& x.blacks == y.blacks
				&& x.whites == y.whites
				&& x.passant == y.passant
				&& x.peutPetitRoqueBlancs == y.peutPetitRoqueBlancs
				&& x.peutGrandRoqueBlancs == y.peutGrandRoqueBlancs
				&& x.peutPetitRoqueNoirs == y.peutPetitRoqueNoirs
				&& x.peutGrandRoqueNoirs == y.peutGrandRoqueNoirs
				&& x.white == y.white;

	}
	
	public static bool operator != ( FingerPrint x, FingerPrint y )
	{
		return !(x == y);
	}
}
