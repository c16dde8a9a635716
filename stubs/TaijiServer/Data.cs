// Replacement for the course server: the data it serves, loaded from data.json (snake_case keys).
// Practice seconds and added courses change in memory while the server runs; the file is never written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TaijiServer
{
    public class ServerData
    {
        public List<Category> Categories { get; set; } = new List<Category>();
        public List<Course> Courses { get; set; } = new List<Course>();
        public List<User> Users { get; set; } = new List<User>();
        /// <summary>The feedback options, in the order the client numbers them (1, 2, ...).</summary>
        public List<Advice> Advice { get; set; } = new List<Advice>();
        /// <summary>The about text (watch_taiji's data.title).</summary>
        public string About { get; set; } = string.Empty;
        public VersionInfo Version { get; set; } = new VersionInfo();

        public static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower
        };

        public static ServerData Load(string file)
        {
            return JsonSerializer.Deserialize<ServerData>(File.ReadAllText(file), FileOptions);
        }
    }

    public class Category
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string WatchImg { get; set; }
    }

    public class Course
    {
        public string Id { get; set; }
        public string CateId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>People practising it besides the users in this file; the reply adds the users who added it.</summary>
        public int Parson { get; set; }
        /// <summary>"1" to "5".</summary>
        public string Level { get; set; }
        public string Suitable { get; set; }
        public string WatchImg { get; set; }
        public string CoverImg { get; set; }
        [JsonPropertyName("video")]
        public List<CourseVideo> Videos { get; set; } = new List<CourseVideo>();
    }

    public class CourseVideo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>Path under the video host, without a leading '/'.</summary>
        public string SmallFile { get; set; }
        /// <summary>Length in seconds; a course's video_total_time is the sum.</summary>
        public int Seconds { get; set; }
    }

    public class User
    {
        public string Uid { get; set; }
        public string Nickname { get; set; }
        /// <summary>"0" male, "1" female.</summary>
        public string Sex { get; set; } = "0";
        public string Birthday { get; set; } = string.Empty;
        public string PosCity { get; set; } = string.Empty;
        public string HeadImg { get; set; }
        public double WeekSeconds { get; set; }
        public double MonthSeconds { get; set; }
        /// <summary>Course ids in the order they were added.</summary>
        public List<string> AddedCourses { get; set; } = new List<string>();
    }

    public class Advice
    {
        public string Id { get; set; }
        public string Title { get; set; }
    }

    public class VersionInfo
    {
        public string Version { get; set; } = "1";
        /// <summary>File name of the update package, served at "/" + File.</summary>
        public string File { get; set; } = "SelvaZo.apk";
    }

    /// <summary>One watch_get_advice that was received.</summary>
    public class Feedback
    {
        public string Uid { get; set; }
        public string AdvId { get; set; }
        /// <summary>The option titles the packed adv_id digits name.</summary>
        public List<string> Titles { get; set; } = new List<string>();
    }
}
