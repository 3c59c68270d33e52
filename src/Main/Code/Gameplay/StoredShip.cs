/*
 * Pairs a ship library entry with a configuration. Converts that pair to and from a StoredShip XML
 * element, keyed by the entry's name and the enum value's name.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class StoredShip
{
    public ShipLibraryEntry entry;
    public EStoredShipConfig config;

    public enum EStoredShipConfig
    {
        Combat,
        Mining,
        Cargo,
        COUNT
    }

    public XmlElement Serialize(XmlDocument doc)
    {
        // Returns null when no entry is set.
        if ( !entry )
        {
            return null;
        }
        XmlElement elem = doc.CreateElement( "StoredShip" );
        elem.SetAttribute( "entryName", entry.name );
        elem.SetAttribute( "config", config.ToString() );
        return elem;
    }

    public bool LoadFromXml(XmlElement elem)
    {
        entry = Game.shipLibrary.GetShipEntry( elem.GetAttribute( "entryName" ) );
        if ( entry == null )
        {
            Debug.LogError( "Could not find ship prefab " + elem.GetAttribute( "entryName" ) );
            return false;
        }

        string configName = elem.GetAttribute( "config" );
        // Compares the saved name with each value below COUNT. A name that matches none leaves
        // config as it was.
        for ( int i = 0; i < (byte)EStoredShipConfig.COUNT; i++ )
        {
            if ( configName == ((EStoredShipConfig)i).ToString() )
            {
                config = (EStoredShipConfig)i;
            }
        }
        return entry;
    }
}
