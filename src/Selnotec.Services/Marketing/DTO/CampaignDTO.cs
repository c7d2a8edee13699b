/*
 * Carries a marketing campaign's basic data: name, description, owning department with its name,
 * the span from StartTime to EndTime in which it runs, and who created it and when.
 */
using System;

namespace Selnotec.Services.Marketing.DTO
{
    public class CampaignDTO
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
