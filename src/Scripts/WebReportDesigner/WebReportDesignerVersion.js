// The version of the browser designer script (FrontendVersionWRD compares a client version with the
// text between the first two single quotes of this file, so no other single quote may come before it).
var llWebReportDesignerVersion = '28.0.0';
