using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class ShowVersionNumber : MonoBehaviour
{
    // Setup
    void Awake()
    {

    }

    // On start
    void Start()
    {
        // Get reference to text
        Text text = GetComponent<Text>();

        // Get version
        string version = Application.version;

        // Get build number by reading manifest file
        string buildNumber = null;
        TextAsset manifestAsset = Resources.Load<TextAsset>("UnityCloudBuildManifest.json");
        if (manifestAsset)
        {
            UnityCloudBuildManifest manifest = JsonUtility.FromJson<UnityCloudBuildManifest>(manifestAsset.text);
            buildNumber = manifest.buildNumber;
        }

        // Update version text depending on whether the build number is null or not
        if (buildNumber != null)
        {
            text.text = String.Format("v{0}.{1}", version, buildNumber);
        }
        else
        {
            text.text = String.Format("v{0}", version);
        }
    }

    // Unity cloud build manifest
    struct UnityCloudBuildManifest
    {
        public string scmCommitId;
        public string scmBranch;
        public string buildNumber;
        public string buildStartTime;
        public string projectId;
        public string bundleId;
        public string unityVersion;
        public string xcodeVersion;
        public string cloudBuildTargetName;
    }
}
