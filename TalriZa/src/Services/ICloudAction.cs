/*
 * A pending transfer of one file to or from the cloud, with attempt count, progress and its change
 * event, and an Execute that runs against a database connection.
 */
using System;
using SQLitePCL.pretty;

namespace TalriZa.Services
{
    public interface ICloudAction
    {
        event EventHandler<EventArgs> ProgressChanged;

        int Attempts { get; set; }
        ICloudFileInfo FileInfo { get; set; }
        int Id { get; }
        int Progress { get; set; }
        bool ToCloud { get; }

        bool Execute(IDatabaseConnection dbt);
    }
}
