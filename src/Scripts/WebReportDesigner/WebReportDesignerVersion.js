// The version of the browser designer's script; FrontendVersionWRD compares a client's version with it.
var llWebReportDesignerVersion = '28.0.0';
