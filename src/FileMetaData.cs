/*
 * Holds one file's lastModified value, kept in the filesMetaData of Story and SideStory.
 */
using UnityEngine;

public class FileMetaData {
	public double lastModified;
}
