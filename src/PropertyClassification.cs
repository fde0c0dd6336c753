using System.Collections.Generic;

/// <summary>
/// Describes one entity type. types, bitsNeeded, propertyNames and defaultValues are parallel
/// arrays that share one index per property.
/// </summary>
public class PropertyClassification {
	//which transfer classification and order is used
	public short index;
	//we store the types that each property is. types will be encoded is the protocols entityConfig.txt and stored in the entity.cs file generated from it
	//the types field is needed in the class, because it allows us to serialize and read things out to output streams.
	public byte[] types;
	public byte[] bitsNeeded;

	//we store the name of each property so when we are interacting with a concrete protocol entity (e.g. tile, player, fruit),
	//we can get at properties by name rather than using their index positions in the array, because it is theoretically possible
	//to update the protocol in between code versions.
	//acutally, index positions are supposed to be falling columns, however they are not currently enforced yet, so we have this anyway.
	//we also store the name of this entity as well. Unless we wanted to store properties in lists allowing for them to go to whatever index
	//they need, and also jumbling numbering updates having to scroll right through the config file
	public string[] propertyNames;
	public object[] defaultValues;
	public string entityName;

	private Dictionary<string, int> configMap = new Dictionary<string, int>();

	public PropertyClassification(short index, byte[] types, byte[] bitsNeeded, string[] propertyNames, string entityName, object[] defaultValues) {
		this.index = index;
		this.types = types;
		this.bitsNeeded = bitsNeeded;
		// Dictionary.Add throws ArgumentException on a duplicate, so property names must be unique
		// within an entity.
		for (int i = 0;i < propertyNames.Length; i++) {
			configMap.Add (propertyNames[i], i);
		}
		this.propertyNames = propertyNames;
		this.entityName = entityName;
		this.defaultValues = defaultValues;
	}
	/// <summary>
	/// Returns -1 for an unknown name, and callers that index arrays with the result must check for
	/// it.
	/// </summary>
	public int NameToIndex (string s){
		int ret;
		if (configMap.TryGetValue (s, out ret)) {
			return ret;
		}
		return -1;
	}

	/// <summary>
	/// Returns the configured default, not a live value. Null means either an unknown name or no
	/// default.
	/// </summary>
	public object get(string s) {
		int ret;
		if (configMap.TryGetValue (s, out ret)) {
			return defaultValues[ret];
		}
		return null;
	}
}
