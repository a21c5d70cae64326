/*
 * Wraps an XNA storage container on the active storage device, opened either at once or
 * asynchronously, and forwards file operations to it.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework.Storage;


public sealed class StorageContainer
{
    	Microsoft.Xna.Framework.Storage.StorageContainer container;
    	IAsyncResult fileAsyncResult;
public string ContainerName = string.Empty;
public enum StorageState{
Unopened,
Opening,
Opened
}
/// <summary>
/// With blocking, the constructor waits for the open to finish and sets State to Opened; otherwise
/// State is Opening and CompleteOpen must be polled until it reports Opened.
/// </summary>
public StorageContainer(string name,bool blocking){
// The container title is always ContainerTitle. The name argument is only stored in ContainerName.
fileAsyncResult = NetworkScoreComponent.Instance.ActiveStorageDevice.BeginOpenContainer(NetworkScoreComponent.ContainerTitle, null, null);
            if (blocking) 
			{

                fileAsyncResult.AsyncWaitHandle.WaitOne();



                container = NetworkScoreComponent.Instance.ActiveStorageDevice.EndOpenContainer(fileAsyncResult);

                fileAsyncResult = null;

				State = StorageState.Opened;

            }
			else
			{
				State = StorageState.Opening;

			}

	ContainerName = name;
}
public StorageState State;
/// <summary>
/// Can be called every frame: it finishes the open only while State is Opening and the async result
/// has completed, and otherwise does nothing.
/// </summary>
public void CompleteOpen(){
if(State == StorageState.Opening&& fileAsyncResult.IsCompleted){

 container = NetworkScoreComponent.Instance.ActiveStorageDevice.EndOpenContainer(fileAsyncResult);
		State = StorageState.Opened;
}
}
/// <summary>
/// These file members use the underlying container, which is assigned only once State is Opened.
/// </summary>
public bool FileExists(string fileName){
return container.FileExists(fileName);
}
public System.IO.Stream OpenFile(string fileName, FileMode fm)
{
return container.OpenFile( fileName,  fm);
}
public System.IO.Stream CreateFile(string fileName)
{
return container.CreateFile( fileName);
}
        /// <summary>
        /// Copies text line by line: each line the reader returns is written with WriteLine to a
        /// newly created target file.
        /// </summary>
        public void CopyFile(string FROM, string TO)
        {

            using Stream DataFrom=container.OpenFile(FROM, FileMode.Open);

            Stream fileTo=container.CreateFile(TO);

            using (StreamWriter sw = new StreamWriter(fileTo))
            {
                using (StreamReader sr = new StreamReader(DataFrom))
                {
                    string currentLine;
                    // currentLine will be null when the StreamReader reaches the end of file



                    while ((currentLine = sr.ReadLine()) != null)
                    {
                        sw.WriteLine(currentLine);
                    }




                }

            }
            DataFrom.Close();
            fileTo.Close();

        }
/// <summary>
/// Opens the file for writing at its end, creating it when it does not exist.
/// </summary>
public System.IO.Stream AppendToFile(string fileName)
{
return container.OpenFile(fileName, FileMode.Append);
}
public void DeleteFile(string fileName){
   container.DeleteFile(fileName);
}


/// <summary>
/// Disposes the underlying XNA container and leaves State unchanged.
/// </summary>
public void DisposeContainer(){

   container.Dispose();

}
}
