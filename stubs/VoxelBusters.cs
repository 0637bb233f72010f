// Stand-in for the device's share sheet (VoxelBusters.NativePlugins): it prints the sheet's text and
// link, then calls back as closed.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public enum eShareResult
    {
        CLOSED
    }

    public class ShareSheet
    {
        public string Text;
        public string URL;
    }

    public class UIHandler
    {
        /// <summary>
        /// Does nothing in this stub, unlike the plug-in, which places the share popover at the
        /// last touch.
        /// </summary>
        public void SetPopoverPointAtLastTouchPosition()
        {
        }
    }

    public class SharingHandler
    {
        public void ShowView(ShareSheet shareSheet, Sharing.SharingCompletion onCompletion)
        {
            Debug.LogFormat("Share sheet: {0} {1}", shareSheet.Text, shareSheet.URL);
            onCompletion(eShareResult.CLOSED);
        }
    }

    public static class NPBinding
    {
        public static readonly UIHandler UI = new UIHandler();
        public static readonly SharingHandler Sharing = new SharingHandler();
    }
}

namespace VoxelBusters.NativePlugins.Sharing
{
    public delegate void SharingCompletion(eShareResult result);
}
