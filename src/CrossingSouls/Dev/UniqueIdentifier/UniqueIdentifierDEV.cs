/*
 * A component with a few inspector fields and a private string marked with the UniqueIdentifierDEV
 * attribute, exposed read-only through UniqueID. The attribute carries no data and only marks that
 * field.
 */
using System;
using UnityEngine;
using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.Dev.UniqueIdentifier
{
    public partial class internalID : MonoBehaviour,IRuntimeSerializable
    {
        public Transform t;

        public int a;

        [Space(20)]
        public float d;

        [Range(0,2)]
        public float td;

        [UniqueIdentifierDEV]
        [SerializeField]
        private string _uniqueID;

        public string UniqueID
        {
            get
            {
                return _uniqueID;
            }
        }
    }

    public sealed class UniqueIdentifierDEV : PropertyAttribute
    {
        public UniqueIdentifierDEV()
        {}
    }
}
