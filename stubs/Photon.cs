/*
 * Stand-in for Photon PUN: a network view whose ViewID stays 0 until the hosts assign one, as
 * the network does a little after an object spawns.
 */
namespace Photon.Pun
{
    public class PhotonView : UnityEngine.MonoBehaviour
    {
        public int ViewID { get; set; }
    }
}
