/*
 * Writes a tuning asset into a save as only its asset path under the key "assetPath". On load it
 * resolves that path through ResourceDB and returns the loaded asset instead of rebuilding the
 * asset's fields.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using UnityEngine;
namespace Assets.Scripts.Service.Persistence
{
    public class TuningRefSerializationSurrogate : ISerializationSurrogate
    {
        public void GetObjectData (object obj, SerializationInfo info, StreamingContext context)
        {
            AssetTuningDefinition tuningDef = (AssetTuningDefinition)obj;
            info.AddValue("assetPath", tuningDef.AssetPath);
        }

        public object SetObjectData (object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            string path = info.GetString ("assetPath");
            AssetTuningDefinition assetDef = null;
            try {
                // The saved path is normalized by GetResourceDBName before the lookup.
                path = ResourceDB.GetResourceDBName (path);
                assetDef = ResourceDB.GetTuning (path);
            }
            catch (Exception ex) {
                Debug.LogError ("Could not restore Tuning. assetPath = " + path + " due to exception " + ex);
            }
            // If resolving the path throws, the error is logged and null is returned instead of an
            // asset.
            return assetDef;
        }
    }
}
