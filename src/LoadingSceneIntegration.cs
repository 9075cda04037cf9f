/*
 * Empty class; its imports reference Bolt, UdpKit and Unity rendering.
 */
using UdpKit;
using UdpKit.Platform;
using UnityEngine;
using Bolt.Utils;
using UnityEngine.Rendering;

public class LoadingSceneIntegration
{
}
