// The version of the browser report viewer script (FrontendVersionWRV compares a client version with the
// text between the first two single quotes of this file, so no other single quote may come before it).
var llWebReportViewerVersion = '28.0.0';
