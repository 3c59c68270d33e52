using UnityEngine;

[System.Serializable]
public class Vector3PID {

	public float pFactor, iFactor, dFactor;

	private Vector3 integral;
	private Vector3 lastError;

	/// <summary>
	/// Initializes a new instance of the <see cref="Vector3PID"/> class.
	/// </summary>
	/// <param name="pFactor">P factor.</param>
	/// <param name="iFactor">I factor.</param>
	/// <param name="dFactor">D factor.</param>
	public Vector3PID(float pFactor, float iFactor, float dFactor){
		this.pFactor = pFactor;
		this.iFactor = iFactor;
		this.dFactor = dFactor;
	}

	/// <summary>
	/// Update the specified currentError and timeFrame.
	/// </summary>
	/// <param name="currentError">Current error.</param>
	/// <param name="timeFrame">Time frame.</param>
	public Vector3 Update(Vector3 currentError, float timeFrame){
		
		integral += currentError * timeFrame;
		Vector3 deriv = (currentError - lastError) / timeFrame;
		lastError = currentError;
		return currentError * pFactor + 
				integral * iFactor +
				deriv * dFactor;
	}
}
